/*
 * Holds the state for parsing one multipart request body: four byte markers, a step value naming
 * which marker is current, and two memory buffers. It also holds the size and position counters,
 * the request's boundary bytes and its encoding. The FindBoundaryStep members are named one-to-one
 * after the four markers, in the order the markers are declared. Only TotalSize and CurrentPoint
 * can be changed from outside; every other value is exposed read-only.
 */
using System;
using System.IO;
using System.Linq;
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
        private int fileNameStartPoint = 0;
        private int fileNum = 0;
        private int maxTempFileBufferSize = 0;
        private _59UpProcess currentUserProcess;
        private _59UpConfigInfo configInfo;
        private MemoryStream currentServerBufferStream;
        private MemoryStream currentServerTempBufferStream;
        /// <summary>
        /// Int64, so request lengths beyond int's 2,147,483,647 limit still fit.
        /// </summary>
        private Int64 totalSize;
        private Int64 maxRequestSize;
        private Int64 currentPoint;
        private string tempPath;
        private string contentType;
        private byte[] boundaryFlag;
        private int boundaryFlagSize;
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
            // Read-only from outside; the limit lives in the maxRequestSize field, which only
            // this class can assign.
            get { return maxRequestSize; }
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
        /// Private wrapper over the tempPath field.
        /// </summary>
        private string TempPath
        {
            get { return tempPath; }
        }
        /// <summary>
        /// HTTP请求的媒体类型(MIME Type)，主要指二进制文件类型,text/plain
        /// </summary>
        public string ContentType
        {
            get { return contentType; }
        }
        /// <summary>
        /// 请求的头标记
        /// </summary>
        public byte[] BoundaryFlag
        {
            // Returns the stored array itself, not a copy, so a caller that writes into it changes
            // the boundary this instance holds.
            get { return boundaryFlag; }
        }
        /// <summary>
        /// 请求的头标记长度
        /// </summary>
        public int BoundaryFlagSize
        {
            // Stored in its own field rather than computed from the array's Length.
            get { return boundaryFlagSize; }
        }
        /// <summary>
        /// 请求内容的编码格式
        /// </summary>
        public Encoding ContentEncoding
        {
            get { return contentEncoding; }
        }

        /// <summary>
        /// 当前步骤要寻找的标志
        /// </summary>
        private byte[] currentTag
        {
            get { return new byte[][] { FileNameStart, FileNameEnd, FileStreamStart, FileStreamEnd }[(int)findCurrentBoundaryTagPoint]; }
        }

        private bool hasError
        {
            get { return currentUserProcess.uploadStatus == _59UpProcess.Status.HasError; }
        }
        #endregion

        /// <summary>
        /// 按请求的媒体类型和编码初始化解析状态；请求超过允许的最大值时拒绝
        /// </summary>
        internal _59UpStreamDeal(_59UpProcess process, _59UpConfigInfo config, string contentType, Encoding encoding)
        {
            currentUserProcess = process;
            configInfo = config;
            currentServerBufferStream = new MemoryStream();
            currentServerTempBufferStream = new MemoryStream();
            totalSize = process.TotalSize;
            maxRequestSize = (Int64)config.MaxRequestLength * 1024;
            this.contentType = contentType;
            contentEncoding = encoding;
            boundaryFlag = encoding.GetBytes(contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"'));
            boundaryFlagSize = boundaryFlag.Length;
            // 文件流以 \r\n-- 加请求的头标记结束
            FileStreamEnd = FileStreamEnd.Concat(boundaryFlag).ToArray();
            maxTempFileBufferSize = 65536;
            if (totalSize > maxRequestSize)
                Fail(1, "上传内容超过允许的最大值 " + config.MaxRequestLength + " KB");
        }

        /// <summary>
        /// 分段读取整个请求流(先取预加载部分，再读其余部分)
        /// </summary>
        internal void Deal(_59UpHelper helper)
        {
            byte[] buffer = helper.GetPreloadedBody();
            Deal(buffer, buffer.Length);
            buffer = new byte[maxTempFileBufferSize];
            int count;
            while (currentPoint < totalSize && (count = helper.ReadBody(buffer, (int)Math.Min(maxTempFileBufferSize, totalSize - currentPoint))) > 0)
                Deal(buffer, count);
            Finish();
        }

        /// <summary>
        /// 请求流读完：其余内容缓冲到共享内存流，文件移入保存目录
        /// </summary>
        internal void Finish()
        {
            if (hasError)
                return;
            currentServerBufferStream.Write(currentServerTempBufferStream.GetBuffer(), 0, (int)currentServerTempBufferStream.Length);
            currentUserProcess.Complete();
        }

        /// <summary>
        /// 解析一段请求流；标志可能分在两段之间，尚不能确定的尾部留在临时内存流中
        /// </summary>
        internal void Deal(byte[] data, int count)
        {
            currentPoint += count;
            currentUserProcess.AddUploaded(count);
            if (hasError)
                return;
            currentServerTempBufferStream.Write(data, 0, count);
            byte[] buffer = currentServerTempBufferStream.GetBuffer();
            int length = (int)currentServerTempBufferStream.Length;
            int start = 0;
            int found;
            while ((found = IndexOf(buffer, start, length, currentTag)) >= 0)
            {
                Take(buffer, start, found - start);
                start = found + currentTag.Length;
                currentServerBufferStream.Write(buffer, found, start - found);
                FoundTag();
                if (hasError)
                    return;
            }
            int keep = Math.Min(length - start, currentTag.Length - 1);
            Take(buffer, start, length - start - keep);
            Buffer.BlockCopy(buffer, length - keep, buffer, 0, keep);
            currentServerTempBufferStream.SetLength(keep);
        }

        /// <summary>
        /// 文件流写入临时文件，其余内容缓冲到共享内存流
        /// </summary>
        private void Take(byte[] buffer, int offset, int count)
        {
            if (findCurrentBoundaryTagPoint == FindBoundaryStep.findFileStreamEnd)
                currentUserProcess.WriteFile(buffer, offset, count);
            else
                currentServerBufferStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// 找到当前标志后的处理，并转到下一步
        /// </summary>
        private void FoundTag()
        {
            switch (findCurrentBoundaryTagPoint)
            {
                case FindBoundaryStep.findFileNameStartTag:
                    fileNameStartPoint = (int)currentServerBufferStream.Length;
                    break;
                case FindBoundaryStep.findFileNameEndTag:
                    BeginFile(contentEncoding.GetString(currentServerBufferStream.GetBuffer(), fileNameStartPoint, (int)currentServerBufferStream.Length - FileNameEnd.Length - fileNameStartPoint));
                    break;
                case FindBoundaryStep.findFileStreamEnd:
                    currentUserProcess.EndFile();
                    break;
            }
            findCurrentBoundaryTagPoint = (FindBoundaryStep)(((int)findCurrentBoundaryTagPoint + 1) % 4);
        }

        /// <summary>
        /// 开始接收一个文件，检查文件个数和类型；空的文件域不产生文件
        /// </summary>
        private void BeginFile(string name)
        {
            if (name.Length == 0)
                return;
            currentUserProcess.BeginFile(name);
            string extName = currentUserProcess.fileExtName;
            if (++fileNum > configInfo.MaxFileNum)
                Fail(2, "一次最多上传 " + configInfo.MaxFileNum + " 个文件");
            else if (!string.IsNullOrEmpty(configInfo.FileTypes) && !configInfo.FileTypes.Split(',').Any(type => type.Trim().Equals(extName, StringComparison.OrdinalIgnoreCase)))
                Fail(3, "不允许上传 " + extName + " 类型的文件");
        }

        /// <summary>
        /// 拒绝本次上传，不再交还任何请求内容
        /// </summary>
        private void Fail(int code, string message)
        {
            currentUserProcess.Fail(code, message);
            currentServerBufferStream.SetLength(0);
        }

        private static int IndexOf(byte[] buffer, int start, int length, byte[] tag)
        {
            for (int i = start; i <= length - tag.Length; i++)
            {
                int j = 0;
                while (j < tag.Length && buffer[i + j] == tag[j])
                    j++;
                if (j == tag.Length)
                    return i;
            }
            return -1;
        }
    }
}
