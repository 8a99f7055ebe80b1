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
        private _59UpHelper _59UpHelper;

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
        /// 释放该HttpModule占用的相关资源
        /// </summary>
        public void Dispose()
        {
            
        }
        #endregion

        private void OnApplicationEvent(object sender, EventArgs e)
        {
        }

    }
}
