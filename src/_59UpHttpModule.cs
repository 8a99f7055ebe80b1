/*
 * Declares the request module, which holds the configuration, stream-parsing, progress and helper
 * objects. ASP.NET creates one module instance per HttpApplication object, and each of those
 * serves one request at a time. Concurrent requests therefore do not share these fields.
 */
using System;
using System.Web;

namespace _59UploadControl
{
    /// <summary>
    /// 描述HttpModule配置模块的类
    /// </summary>
    public partial class _59UpHttpModule : IHttpModule
    {

        #region Field
        /// <summary>
        /// 配置信息类
        /// </summary>
        private _59UpConfigInfo configInfo;
        /// <summary>
        /// 数据流处理类
        /// </summary>
        private _59UpStreamDeal streamProcess;
        /// <summary>
        /// 上传进度类
        /// </summary>
        private _59UpProcess uploadProcess;
        /// <summary>
        /// Http处理辅助类
        /// </summary>
        private _59UpHelper httpHelper;

        #endregion

        static _59UpHttpModule()
        {
            _59UpRun.Startup();
        }

        #region Property
        /// <summary>
        /// 获得当前的配置模块名称
        /// </summary>
        public String ModuleName
        {
            // Returns a constant rather than reading any configured name.
            get { return "_59UpHttpModule"; }
        }
        #endregion

        #region IHttpModule Members

        /// <summary>
        /// 在请求开始时接管上传请求
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += OnApplicationEvent;
        }

        /// <summary>
        /// 释放该HttpModule占用的相关资源
        /// </summary>
        public void Dispose()
        {
            
        }
        #endregion

        private void OnApplicationEvent(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            HttpRequest request = context.Request;
            // 只处理 multipart/form-data 的 POST 请求，其余请求原样通过
            if (request.HttpMethod != "POST" || !request.ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                return;
            configInfo = new _59UpConfigInfo(context);
            uploadProcess = new _59UpProcess();
            uploadProcess.UploadID = Guid.NewGuid().ToString();
            uploadProcess.beginTime = DateTime.Now;
            uploadProcess.TotalSize = request.ContentLength;
            uploadProcess.tempFilePath = configInfo.TempPath;
            uploadProcess.FileSavePath = configInfo.FileSavePath;
            uploadProcess.uploadStatus = _59UpProcess.Status.Uploading;
            context.Items[typeof(_59UpProcess)] = uploadProcess;
            streamProcess = new _59UpStreamDeal(uploadProcess, configInfo, request.ContentType, request.ContentEncoding);
            httpHelper = new _59UpHelper(context);
            try
            {
                streamProcess.Deal(httpHelper);
                httpHelper.SetRequestBody(streamProcess.ContextBuf);
            }
            finally
            {
                uploadProcess.Dispose();
            }
        }

    }
}
