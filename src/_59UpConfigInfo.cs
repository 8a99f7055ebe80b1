using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;

namespace _59UploadControl
{
    /// <summary>
    /// 描述配置模块的配置数据类
    /// </summary>
    internal class _59UpConfigInfo
    {
        #region Field
        private string computerCode;
        private string regCode;
        private int limitRequestLength;
        private int maxRequestLength;
        private int maxFileNum;
        private string copyRightInfo;
        private string tempPath;
        private string fileSavePath;
        private bool saveType;
        private string fileTypes;
        private NameValueCollection pageSettings;
        #endregion

        /// <summary>
        /// Internal, so only code in this assembly can create an instance.
        /// </summary>
        internal _59UpConfigInfo(HttpContext context)
        {
            // 页面上的控件设置优先，未设置的取 web.config 的 appSettings
            pageSettings = context.Application[typeof(_59Upload).Name + context.Request.FilePath] as NameValueCollection ?? new NameValueCollection();
            limitRequestLength = ((HttpRuntimeSection)WebConfigurationManager.GetSection("system.web/httpRuntime")).MaxRequestLength;
            if (!int.TryParse(Setting("_59Up.MaxRequestLength"), out maxRequestLength))
                maxRequestLength = limitRequestLength;
            if (!int.TryParse(Setting("_59Up.MaxFileNum"), out maxFileNum))
                maxFileNum = int.MaxValue;
            tempPath = MapDirectory(Setting("_59Up.TempPath"));
            fileSavePath = MapDirectory(Setting("_59Up.FileSavePath"));
            fileTypes = Setting("_59Up.FileTypes");
        }

        private string Setting(string key)
        {
            return pageSettings[key] ?? WebConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// 把 ~/ 开头的虚拟路径映射为物理路径，并创建不存在的目录
        /// </summary>
        private static string MapDirectory(string path)
        {
            if (VirtualPathUtility.IsAppRelative(path))
                path = HostingEnvironment.MapPath(path);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The runtime calls this once per application domain, before the first instance or static
        /// member is used. If Startup throws, the type stays unusable in that domain.
        /// </summary>
        static _59UpConfigInfo()
        {
            _59UpRun.Startup();
        }

        #region Property
        /// <summary>
        /// 计算机机器码
        /// </summary>
        public string ComputerCode
        {
            get { return computerCode; }
            set { computerCode = value; }
        }

        /// <summary>
        /// 授权码
        /// </summary>
        public string RegCode
        {
            get { return regCode; }
            set { regCode = value; }
        }

        /// <summary>
        /// 服务器IIS规定的请求最大值
        /// </summary>
        public int LimitRequestLength
        {
            get { return limitRequestLength; }
        }

        /// <summary>
        /// 请求最大值
        /// </summary>
        public int MaxRequestLength
        {
            get { return maxRequestLength; }
        }

        /// <summary>
        /// 一次性上传最大文件个数
        /// </summary>
        public int MaxFileNum
        {
            get { return maxFileNum; }
        }

        /// <summary>
        /// 公司信息
        /// </summary>
        public string CopyRightInfo
        {
            get { return copyRightInfo; }
        }

        /// <summary>
        /// 临时文件目录
        /// </summary>
        public string TempPath
        {
            get { return tempPath; }
            set { tempPath = value; }
        }

        /// <summary>
        /// 保存文件目录
        /// </summary>
        public string FileSavePath
        {
            get { return fileSavePath; }
            set { fileSavePath = value; }
        }

        /// <summary>
        /// 允许上传的文件扩展名，逗号分隔；为空时不限
        /// </summary>
        public string FileTypes
        {
            get { return fileTypes; }
        }
        #endregion

    }
}
