/*
 * Holds the state for parsing one multipart request body: four byte markers, a step value naming
 * which marker is current, and two memory buffers. It also holds the size and position counters,
 * the request's boundary bytes and its encoding. The FindBoundaryStep members are named one-to-one
 * after the four markers, in the order the markers are declared. Only TotalSize and CurrentPoint
 * can be changed from outside; every other value is exposed read-only.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace _59UploadControl
{
    /// <summary>
    /// 描述上传流处理模块的数据类，主要负责解析请求流，并生成上传文件存放到文件系统中
    /// </summary>
    internal class _59UpStreamDeal
    {
        /// <summary>
        /// Each step is named after one of the four marker arrays below, in the same order as those
        /// arrays are declared.
        /// </summary>
        private enum FindBoundaryStep
        {
            /// <summary>
            /// 寻找文件名开始标志
            /// </summary>
            findFileNameStartTag,
            /// <summary>
            /// 寻找文件名结束标志
            /// </summary>
            findFileNameEndTag,
            /// <summary>
            /// 寻找文件流开始标志
            /// </summary>
            findFileStreamStart,
            /// <summary>
            /// 寻找文件流结束标志
            /// </summary>
            findFileStreamEnd,
        };

        #region Field
        /// <summary>
        /// 二进制文件名称开始标志
        /// </summary>
        private byte[] FileNameStart = new byte[] { 102, 105, 108, 101, 110, 97, 109, 101, 61, 34 };
        /// <summary>
        /// 二进制文件名称结束标志
        /// </summary>
        private byte[] FileNameEnd = new byte[] { 34, 13, 10 };
        /// <summary>
        /// 二进制文件流开始标志
        /// </summary>
        private byte[] FileStreamStart = new byte[] { 13, 10, 13, 10 };
        /// <summary>
        /// 二进制文件流结束标志
        /// </summary>
        private byte[] FileStreamEnd = new byte[] { 13, 10, 45, 45 };
        /// <summary>
        /// Starts at the first step, so every new instance begins at the file-name start step.
        /// </summary>
        private FindBoundaryStep findCurrentBoundaryTagPoint = FindBoundaryStep.findFileNameStartTag;
        private bool findMarcoHasDone = false;
        private int findPointFlag = 0;
        private int findFileStreamStartTag = 0;
        private int maxTempFileBufferSize = 0;
        private _59UpProcess currentUserProcess;
        private MemoryStream currentServerBufferStream;
        private MemoryStream currentServerTempBufferStream;
        /// <summary>
        /// Int64, so request lengths beyond int's 2,147,483,647 limit still fit.
        /// </summary>
        private Int64 totalSize;
        private Int64 MaxRequestLength;
        private Int64 currentPoint;
        private string TempPath;
        private string Updir;
        private byte[] BoundaryFlag;
        private int BoundaryFlagSize;
        private Encoding contentEncoding;
        #endregion

        /// <summary>
        /// Runs Startup once, before this type is first used.
        /// </summary>
        static _59UpStreamDeal()
        {
            _59UpRun.Startup();
        }

        #region Property
        /// <summary>
        /// 当前上传线程的进度类
        /// </summary>
        public _59UpProcess UploadProcess
        {
            get { return currentUserProcess; }
        }
        /// <summary>
        /// 共享内存流，最关键的流数据需要缓冲到这此处
        /// </summary>
        public MemoryStream ContextBuf
        {
            get { return currentServerBufferStream; }
        }
        /// <summary>
        /// 临时内存流，缓冲关键流以外的流数据
        /// </summary>
        public MemoryStream ContextTempBuf
        {
            get { return currentServerTempBufferStream; }
        }
        /// <summary>
        /// 当前上传请求内容的总长度
        /// </summary>
        public Int64 TotalSize
        {
            get { return totalSize; }
            set { totalSize = value; }
        }
        /// <summary>
        /// 允许的请求内容最大长度
        /// </summary>
        public Int64 MaxRequestSize
        {
            // Read-only from outside; the limit lives in the MaxRequestLength field, which only
            // this class can assign.
            get { return MaxRequestLength; }
        }
        /// <summary>
        /// 流指针
        /// </summary>
        public Int64 CurrentPoint
        {
            get { return currentPoint; }
            set { currentPoint = value; }
        }
        /// <summary>
        /// Private wrapper over the TempPath field. The two names differ only in case, which C#
        /// treats as distinct identifiers.
        /// </summary>
        private string tempPath
        {
            get { return TempPath; }
        }
        /// <summary>
        /// HTTP请求的媒体类型(MIME Type)，主要指二进制文件类型,text/plain
        /// </summary>
        public string contextType
        {
            // Backed by the Updir field.
            get { return Updir; }
        }
        /// <summary>
        /// 请求的头标记
        /// </summary>
        public byte[] boundaryFlag
        {
            // Returns the stored array itself, not a copy, so a caller that writes into it changes
            // the boundary this instance holds.
            get { return BoundaryFlag; }
        }
        /// <summary>
        /// 请求的头标记长度
        /// </summary>
        public int boundaryFlagSize
        {
            // Stored in its own field rather than computed from the array's Length.
            get { return BoundaryFlagSize; }
        }
        /// <summary>
        /// 请求内容的编码格式
        /// </summary>
        public Encoding contextEncoding
        {
            get { return contentEncoding; }
        }
        #endregion
    }
}
