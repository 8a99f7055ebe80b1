/*
 * Reads the request body straight from the host's worker request, and hands the parts kept for
 * the page back to HttpRequest. The hand-back sets Mono System.Web's private input_stream field.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace _59UploadControl
{
    /// <summary>
    /// Http处理辅助类
    /// </summary>
    internal class _59UpHelper
    {
        private HttpRequest request;
        private HttpWorkerRequest workerRequest;

        internal _59UpHelper(HttpContext context)
        {
            request = context.Request;
            workerRequest = (HttpWorkerRequest)((IServiceProvider)context).GetService(typeof(HttpWorkerRequest));
        }

        /// <summary>
        /// 服务器已经预先读取的请求流
        /// </summary>
        internal byte[] GetPreloadedBody()
        {
            return workerRequest.GetPreloadedEntityBody() ?? new byte[0];
        }

        /// <summary>
        /// 读取其余的请求流，返回读到的字节数
        /// </summary>
        internal int ReadBody(byte[] buffer, int size)
        {
            return workerRequest.ReadEntityBody(buffer, size);
        }

        /// <summary>
        /// 把文件以外的请求内容交还给请求，页面据此回发
        /// </summary>
        internal void SetRequestBody(MemoryStream body)
        {
            typeof(HttpRequest).GetField("input_stream", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(request, new MemoryStream(body.GetBuffer(), 0, (int)body.Length, false, true));
        }
    }
}
