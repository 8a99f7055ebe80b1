/*
 * Runs the built upload control inside a live copy of the sample site and checks it over HTTP.
 * SiteFixture builds a fresh temp site from web.config, Default.aspx, Limits.aspx and the control
 * assembly, starts it on port 8059 and waits for Default.aspx to answer. xUnit shares that one
 * site across all SiteTests. The tests post hand-built multipart bodies and inspect the returned
 * HTML and the App_Data folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace _59UploadControl.Tests
{
    /// <summary>
    /// 把示例站点和 Limits.aspx 复制到临时目录，用 sample/start 在 127.0.0.1:8059 上启动
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Site = Path.Combine(Path.GetTempPath(), "_59UpSite");
        public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8059/") };
        private readonly Process server;

        public SiteFixture()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            // A leftover site from an earlier run is deleted first; otherwise old files in
            // App_Data could break the empty-folder checks in RefusedUploadKeepsNoFile.
            if (Directory.Exists(Site))
                Directory.Delete(Site, true);
            Directory.CreateDirectory(Site + "/bin");
            File.Copy(root + "/sample/web.config", Site + "/web.config");
            File.Copy(root + "/sample/Default.aspx", Site + "/Default.aspx");
            File.Copy(root + "/tests/Limits.aspx", Site + "/Limits.aspx");
            // The site runs the same control assembly the tests load, copied into bin.
            File.Copy(typeof(_59Upload).Assembly.Location, Site + "/bin/_59UploadControl.dll");
            server = Process.Start(new ProcessStartInfo(root + "/sample/start", Site + " 8059") { UseShellExecute = false });
            // Polls up to 60 times, one second apart. ContinueWith turns a refused connection into
            // false instead of an exception, and the constructor returns even if the site never
            // came up.
            for (int i = 0; i < 60 && !Client.GetAsync("Default.aspx").ContinueWith(t => t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && t.Result.IsSuccessStatusCode).Result; i++)
                Thread.Sleep(1000);
        }

        public void Dispose()
        {
            Process.Start("kill", server.Id.ToString()).WaitForExit();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// 像浏览器一样 POST 一个 multipart/form-data 请求；每个部分是 名称、文件名(字段为 null)、内容
        /// </summary>
        private string Post(string page, params Tuple<string, string, byte[]>[] parts)
        {
            MemoryStream body = new MemoryStream();
            foreach (Tuple<string, string, byte[]> part in parts)
            {
                // File parts get a filename and a Content-Type line. Every header block ends with
                // a blank line, and each part's content is followed by CRLF before the next
                // delimiter.
                byte[] head = Encoding.UTF8.GetBytes("--B59\r\nContent-Disposition: form-data; name=\"" + part.Item1 + "\"" +
                    (part.Item2 == null ? "" : "; filename=\"" + part.Item2 + "\"\r\nContent-Type: application/octet-stream") + "\r\n\r\n");
                body.Write(head, 0, head.Length);
                body.Write(part.Item3, 0, part.Item3.Length);
                body.Write(new byte[] { 13, 10 }, 0, 2);
            }
            body.Write(Encoding.UTF8.GetBytes("--B59--\r\n"), 0, 9);
            ByteArrayContent content = new ByteArrayContent(body.ToArray());
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=B59");
            // Blocks on the request and returns the response text whatever the status code.
            return site.Client.PostAsync(page, content).Result.Content.ReadAsStringAsync().Result;
        }

        private static Tuple<string, string, byte[]> Part(string name, string fileName, byte[] data)
        {
            return Tuple.Create(name, fileName, data);
        }

        private static byte[] RandomBytes(int size)
        {
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            return data;
        }

        [Fact]
        public void SamplePageShowsTwoFileInputsAndCopyright()
        {
            string page = site.Client.GetStringAsync("Default.aspx").Result;
            Assert.Equal(2, Regex.Matches(page, "type=\"file\"").Count);
            Assert.Contains("enctype=\"multipart/form-data\"", page);
            Assert.Contains("示范工作室", page);
        }

        [Fact]
        public void PostFromSamplePageSavesFilesAndRaisesUploadComplete()
        {
            byte[] big = RandomBytes(5000000);
            byte[] small = Encoding.UTF8.GetBytes("small file");
            string page = site.Client.GetStringAsync("Default.aspx").Result;
            // Copies every hidden input of the rendered form back into the post as a plain field,
            // so the page handles it as a postback. The regex expects name, id and value in that
            // order.
            var parts = Regex.Matches(page, "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => Part(m.Groups[1].Value, null, Encoding.UTF8.GetBytes(m.Groups[2].Value))).ToList();
            parts.Add(Part("Upload$0", "big.bin", big));
            parts.Add(Part("Upload$1", "small.txt", small));
            parts.Add(Part("Note", null, Encoding.UTF8.GetBytes("hello")));

            string result = Post("Default.aspx", parts.ToArray());

            string saved = site.Site + "/App_Data/files/";
            // Each saved file is reported as name | full saved path | 36-character id, with lines
            // joined by <br/>, followed by the text field. The 5,000,000-byte file stays under the
            // 10240 KB limit of 10,485,760 bytes.
            Assert.Matches("big.bin \\| " + saved + "big.bin \\| [0-9a-f-]{36}<br/>small.txt \\| " + saved + "small.txt \\| [0-9a-f-]{36}<br/>Text: hello", result);
            Assert.Equal(big, File.ReadAllBytes(saved + "big.bin"));
            Assert.Equal(small, File.ReadAllBytes(saved + "small.txt"));
        }

        // 前两例只受 web.config 限制；后三例 web.config 允许，但 Limits.aspx 的控件设置更低
        [Theory]
        [InlineData("Default.aspx", 1, 11000000, ".bin", "超过允许的最大值 10240 KB")]
        [InlineData("Default.aspx", 3, 10, ".bin", "一次最多上传 2 个文件")]
        [InlineData("Limits.aspx", 1, 2000, ".txt", "超过允许的最大值 1 KB")]
        [InlineData("Limits.aspx", 2, 10, ".txt", "一次最多上传 1 个文件")]
        [InlineData("Limits.aspx", 1, 10, ".jpg", "不允许上传 .jpg 类型的文件")]
        public void RefusedUploadKeepsNoFile(string page, int files, int size, string extName, string message)
        {
            site.Client.GetStringAsync(page).Wait();

            // Sends only file parts and no hidden fields. For example, 11,000,000 bytes exceeds
            // 10240 KB, and 2000 bytes exceeds the 1 KB set on Limits.aspx.
            string result = Post(page, Enumerable.Range(0, files).Select(i => Part("Upload$" + i, "refused" + i + extName, RandomBytes(size))).ToArray());

            Assert.Contains(message, result);
            Assert.Empty(Directory.GetFiles(site.Site + "/App_Data/files", "refused*"));
            // A refusal must leave neither a partly saved file nor anything in the temp folder.
            Assert.Empty(Directory.GetFiles(site.Site + "/App_Data/temp"));
        }
    }
}
