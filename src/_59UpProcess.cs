/*
 * Tracks one upload: its ID, start time, total and uploaded sizes, speed and time left. It also
 * records the file being processed with its temporary and save locations, a status with an error
 * code and message, and the list of finished files. Callers can set the ID, start time, total
 * size, temporary path, save path, status and error details. The uploaded size, speed, time left
 * and the current file's path, name, extension and temporary file name have getters only. A new
 * instance starts with status Initializing, error code 0 and an empty finished list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;

namespace _59UploadControl
{
    /// <summary>
    /// 描述文件上传进度信息的类
    /// </summary>
    internal class _59UpProcess
    {

        #region Field
        private HttpContext _currentContext;
        /// <summary>
        /// Created together with the instance and not reassigned in this class, so FinishFiles does
        /// not return null. The property hands out this same list object, so callers can add to it
        /// directly.
        /// </summary>
        private List<_59UpFile> finishFiles = new List<_59UpFile>();
        private string uploadID;
        private DateTime uploadBegin;
        private int currentLeftTime = 0;
        /// <summary>
        /// Int64, like uploadedSize, so bodies larger than 2 GB can be counted. speedSize and
        /// currentLeftTime are plain int.
        /// </summary>
        private Int64 totalSize = 0;
        private Int64 uploadedSize = 0;
        private int speedSize;
        private string currentFilePath;
        private string fileNameWithExt;
        private string _fileExtName;
        private string _tempFilePath;
        private string _tempFileName;
        private string fileSaveFullDir;
        private Status _uploadStatus = Status.Initializing;
        private int currentErrorCode = 0;
        private string currentErrorMessage;
        private FileStream currentFileStream;
        private bool abortFlag = false;
        #endregion

        /// <summary>
        /// Runs Startup once per application domain, before the type is first used.
        /// </summary>
        static _59UpProcess()
        {
            _59UpRun.Startup();
        }

        #region Property
        /// <summary>
        /// 该线程完全成功的上传文件
        /// </summary>
        public List<_59UpFile> FinishFiles
        {
           get { return finishFiles; }
        }
        /// <summary>
        /// 当前进度的全局ID
        /// </summary>
        public string UploadID
        {
          get { return uploadID; } 
          set { uploadID = value; }
        }
        /// <summary>
        /// 上传开始时间
        /// </summary>
        public DateTime beginTime
        {
            get { return uploadBegin; }
            set { uploadBegin = value; }
        }
        /// <summary>
        /// 该线程剩余时间
        /// </summary>
        public int leftTime
        {
            get { return currentLeftTime; }
        }
        /// <summary>
        /// 总数据流大小
        /// </summary>
        public Int64 TotalSize
        {
            get { return totalSize; }
            set { totalSize = value; }
        }
        /// <summary>
        /// 已经上传的数据流大小
        /// </summary>
        public Int64 UploadedSize
        {
            get { return uploadedSize; }
        }
        /// <summary>
        /// 该线程的上传速度
        /// </summary>
        public int SpeedSize
        {
            get { return speedSize; }
        }
        /// <summary>
        /// 当前线程正在处理的文件路径
        /// </summary>
        public string CurrentFilePath
        {
            get { return currentFilePath; }
        }
        /// <summary>
        /// 当前线程正在处理的文件名称(包含扩展名)
        /// </summary>
        public string fileName
        {
            get { return fileNameWithExt; }
        }

        /// <summary>
        /// 当前线程正在处理的文件扩展名
        /// </summary>
        public string fileExtName
        {
            get { return _fileExtName; }
        }
        /// <summary>
        /// 临时文件保存的物理路径
        /// </summary>
        public string tempFilePath
        {
            get { return _tempFilePath; }
            set { _tempFilePath = value; }
        }

        /// <summary>
        /// 临时文件名称
        /// </summary>
        public string tempFileName
        {
            get { return _tempFileName; }
        }
        /// <summary>
        /// 文件目标上传目录
        /// </summary>
        public string FileSavePath
        {
            get { return fileSaveFullDir; }
            set { fileSaveFullDir = value; }
        }

        /// <summary>
        /// 当前线程的状态
        /// </summary>
        public Status uploadStatus
        {
            get { return _uploadStatus; }
            set { _uploadStatus = value; }
        }
        /// <summary>
        /// 线程的错误代码
        /// </summary>
        public int ErrorCode
        {
            get { return currentErrorCode; }
            set { currentErrorCode = value; }
        }
        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMessage
        {
            get { return currentErrorMessage; }
            set { currentErrorMessage = value; }
        }
        #endregion

        /// <summary>
        /// 定义线程状态的枚举值
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Initializing is 0, the default for the enum, so an unassigned Status value reads as
            /// Initializing. The later members take 1 to 4 in declaration order.
            /// </summary>
            Initializing,
            Uploading,
            HasError,
            UserCancel,
            Complete
        };

        /// <summary>
        /// 累计已上传的数据流大小，并据此计算速度和剩余时间
        /// </summary>
        internal void AddUploaded(int count)
        {
            uploadedSize += count;
            double seconds = (DateTime.Now - uploadBegin).TotalSeconds;
            if (seconds > 0)
                speedSize = (int)(uploadedSize / seconds);
            if (speedSize > 0)
                currentLeftTime = (int)((totalSize - uploadedSize) / speedSize);
        }

        /// <summary>
        /// 开始接收一个文件：只取客户端路径中的文件名，在临时目录中新建临时文件
        /// </summary>
        internal void BeginFile(string name)
        {
            fileNameWithExt = name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            _fileExtName = Path.GetExtension(fileNameWithExt);
            _tempFileName = Guid.NewGuid().ToString("N");
            currentFilePath = Path.Combine(_tempFilePath, _tempFileName);
            currentFileStream = File.Create(currentFilePath);
        }

        /// <summary>
        /// 写入当前文件的内容；没有打开的文件(空的文件域)时丢弃
        /// </summary>
        internal void WriteFile(byte[] buffer, int offset, int count)
        {
            if (currentFileStream != null)
                currentFileStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// 当前文件接收完毕，加入完成列表
        /// </summary>
        internal void EndFile()
        {
            if (currentFileStream == null)
                return;
            Dispose();
            finishFiles.Add(new _59UpFile { TempFilePath = currentFilePath, FileSavePath = fileSaveFullDir, FileName = fileNameWithExt });
        }

        /// <summary>
        /// 拒绝本次上传：记录错误并删除已经接收的临时文件
        /// </summary>
        internal void Fail(int code, string message)
        {
            _uploadStatus = Status.HasError;
            currentErrorCode = code;
            currentErrorMessage = message;
            Dispose();
            if (currentFilePath != null)
                File.Delete(currentFilePath);
            foreach (_59UpFile file in finishFiles)
                File.Delete(file.TempFilePath);
            finishFiles.Clear();
        }

        /// <summary>
        /// 上传完成：把全部文件从临时目录移入保存目录
        /// </summary>
        internal void Complete()
        {
            foreach (_59UpFile file in finishFiles)
                file.Save();
            _uploadStatus = Status.Complete;
        }

        /// <summary>
        /// 关闭正在写入的临时文件
        /// </summary>
        public void Dispose()
        {
            if (currentFileStream != null)
                currentFileStream.Close();
            currentFileStream = null;
        }
    }
}
