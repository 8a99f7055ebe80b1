/*
 * Describes one uploaded file by its temporary path, save directory, name and full path; all but
 * the full path can be set from outside.
 */
using System.IO;

namespace _59UploadControl
{
    /// <summary>
    /// 描述该插件上传文件的类
    /// </summary>
    internal class _59UpFile
    {
        #region Field
        private string tempFilePath;
        private string fileSavePath;
        private string fileName;
        private string fileFullPath;
        #endregion

        /// <summary>
        /// Runs Startup once, before this type is first used.
        /// </summary>
        static _59UpFile()
        {
            _59UpRun.Startup();
        }

        #region Property
        /// <summary>
        /// 临时文件物理路径
        /// </summary>
        public string TempFilePath
        {
            get { return tempFilePath; }
            set { tempFilePath = value; }
        }
        /// <summary>
        /// 文件最终保存目录
        /// </summary>
        public string FileSavePath
        {
            get { return fileSavePath; }
            set { fileSavePath = value; }
        }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// 文件保存的绝对目录
        /// </summary>
        public string FileFullPath
        {
            // Read-only: unlike the other three values, fileFullPath can be assigned only within
            // this class.
            get { return fileFullPath; }
        }
        #endregion

        /// <summary>
        /// 把临时文件移入保存目录，同名文件被覆盖
        /// </summary>
        internal void Save()
        {
            fileFullPath = Path.Combine(fileSavePath, fileName);
            File.Delete(fileFullPath);
            File.Move(tempFilePath, fileFullPath);
        }
    }
}
