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
        #endregion

        /// <summary>
        /// Internal, so only code in this assembly can create an instance.
        /// </summary>
        internal _59UpConfigInfo()
        {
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

        #endregion

    }
}
