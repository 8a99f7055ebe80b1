/*
 * Checks that the multipart stream parser gives the same result however the body is divided
 * between two Deal calls, by splitting one fixed body at every byte offset.
 */
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Text;
using System.Web;
using Xunit;

namespace _59UploadControl.Tests
{
    public class StreamDealTests
    {
        // 标志被分在两段之间、空的文件域、文件内容含有分隔标记的开头字节、客户端路径
        [Fact]
        public void ParsesBodySplitAtEveryPoint()
        {
            string dir = Path.Combine(Path.GetTempPath(), "_59UpDeal");
            // The content holds CRLF--Xy and CRLF-, which both start like the delimiter CRLF--XyZ
            // without completing it, so they must be kept as file data.
            const string content = "A\r\n--Xy\r\n-\r\nB";
            byte[] body = Encoding.UTF8.GetBytes(
                "--XyZ\r\nContent-Disposition: form-data; name=\"note\"\r\n\r\nhi\r\n" +
                "--XyZ\r\nContent-Disposition: form-data; name=\"f0\"; filename=\"\"\r\nContent-Type: application/octet-stream\r\n\r\n\r\n" +
                "--XyZ\r\nContent-Disposition: form-data; name=\"f1\"; filename=\"C:\\dir\\b.txt\"\r\nContent-Type: text/plain\r\n\r\n" + content + "\r\n" +
                "--XyZ--\r\n");
            HttpContext context = new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx", ""), new HttpResponse(TextWriter.Null));
            // MaxFileNum is 1 while the body has two file fields, so the Complete result also
            // shows that the field with an empty filename is not counted.
            context.Application["_59Upload" + context.Request.FilePath] = new NameValueCollection {
                { "_59Up.TempPath", dir + "/temp" }, { "_59Up.FileSavePath", dir + "/files" }, { "_59Up.MaxFileNum", "1" } };
            // Offsets run from 0 to the full length, so either call may receive zero bytes.
            for (int split = 0; split <= body.Length; split++)
            {
                _59UpProcess process = new _59UpProcess { TotalSize = body.Length, tempFilePath = dir + "/temp", FileSavePath = dir + "/files" };
                _59UpStreamDeal deal = new _59UpStreamDeal(process, new _59UpConfigInfo(context), "multipart/form-data; boundary=XyZ", Encoding.UTF8);
                deal.Deal(body, split);
                deal.Deal(body.Skip(split).ToArray(), body.Length - split);
                deal.Finish();

                Assert.Equal(_59UpProcess.Status.Complete, process.uploadStatus);
                // The client path C:\dir\b.txt is reduced to its file name.
                Assert.Equal(dir + "/files/b.txt", Assert.Single(process.FinishFiles).FileFullPath);
                Assert.Equal(content, File.ReadAllText(dir + "/files/b.txt"));
                Assert.Empty(Directory.GetFiles(dir + "/temp"));
                Assert.Contains("name=\"note\"\r\n\r\nhi\r\n--XyZ", Encoding.UTF8.GetString(deal.ContextBuf.ToArray()));
            }
        }
    }
}
