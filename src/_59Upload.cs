/*
 * Defines the page control, which carries upload settings and an UploadComplete event. It also
 * defines FileList and UploadFile, the public types that carry each finished file's ID, name and
 * full path. The event keeps its handlers in one private delegate, and every handler takes a
 * FileList.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web;

namespace _59UploadControl
{
    /// <summary>
    /// 自定义控件
    /// </summary>
    [DefaultProperty("Text"), 
        ToolboxData("<{0}:_59Upload runat=server></{0}:_59Upload>")]
    public class _59Upload : WebControl 
    {
        
         public string RegCode
        {
            get;
            set;
        }

        /// <summary>
        /// Getter-only auto-property with no initializer, so it can only be assigned in a
        /// constructor of this class.
        /// </summary>
        [Category("Appearance")]
        public string RegUser
         {
          get ;
        }

        [Category("Appearance")]
        [DefaultValue(""), Bindable(true), Localizable(true)]
        public string CopyRight
        {
            // Fixed text; with no setter, neither markup nor code can change it.
            get { return "Copyright © 示范工作室 2008"; }
        }

        #region Field
        /// <summary>
        /// DefaultValue only informs designers and serializers; it never assigns the property, so
        /// an unset int property here reads 0 and an unset string reads null.
        /// </summary>
        [DefaultValue(""), Category("Appearance"), Bindable(true), Localizable(true)]
        public string FileTypes
        {
            get;
            set;
        }

        [DefaultValue("4096"), Category("Appearance"), Bindable(true), Localizable(true)]
        public int MaxRequestLength
        {
            get;
            set;
        }

        [DefaultValue(""), Category("Appearance"), Bindable(true), Localizable(true)]
        public string TempPath
        {
            get;
            set;
        }

        [DefaultValue(""), Category("Appearance"), Bindable(true), Localizable(true)]
        public string FileSavePath
        {
            get;
            set;
        }


        [DefaultValue(""), Category("Appearance"), Bindable(true), Localizable(true)]
        public int FileNums
        {
            get;
            set;
        }


        /// <summary>
        /// 完成上传事件委托类型
        /// </summary>
        /// <param name="InfoList"></param>
        public delegate void CompleteUpload(FileList InfoList);//处理事件的委托类型
        /// <summary>
        /// Backing delegate for UploadComplete; it is null until a handler is added.
        /// </summary>
        private CompleteUpload onUploadComplete;
        #endregion

        #region Property
        /// <summary>
        /// 上传事件委托实例
        /// </summary>
        public event CompleteUpload UploadComplete
        {
            add
            {
                // Delegate combination appends the handler, so adding the same handler twice makes
                // it run twice.
                onUploadComplete += value;
            }
            remove
            {
                // Removes the last matching occurrence. Removing a handler that was never added
                // changes nothing, and removing the only one leaves the field null.
                onUploadComplete -= value;
            }
        }
        /// <summary>
        /// 是否已经初始化并加载上传文件相关信息操作
        /// </summary>
        private bool hasLoaded = false;

        /// <summary>
        /// 存储上传完全文件信息的集合
        /// </summary>
        private  FileList LoadedFiles;

        /// <summary>
        /// 本次请求的上传进度类，由HttpModule放入HttpContext.Items
        /// </summary>
        private _59UpProcess uploadProcess;
        #endregion

        /// <summary>
        /// 读取本次上传的结果：完成时触发UploadComplete
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (hasLoaded)
                return;
            hasLoaded = true;
            uploadProcess = Context.Items[typeof(_59UpProcess)] as _59UpProcess;
            if (uploadProcess == null || uploadProcess.uploadStatus != _59UpProcess.Status.Complete)
                return;
            LoadedFiles = new FileList();
            foreach (_59UpFile file in uploadProcess.FinishFiles)
                LoadedFiles.Add(new UploadFile { FileName = file.FileName, FileFullPath = file.FileFullPath });
            if (onUploadComplete != null)
                onUploadComplete(LoadedFiles);
        }

        /// <summary>
        /// 表单改为multipart/form-data，并把本页的上传设置交给HttpModule(按页面路径存入Application)
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.Form.Enctype = "multipart/form-data";
            NameValueCollection settings = new NameValueCollection();
            settings["_59Up.TempPath"] = TempPath;
            settings["_59Up.FileSavePath"] = FileSavePath;
            if (MaxRequestLength > 0)
                settings["_59Up.MaxRequestLength"] = MaxRequestLength.ToString();
            if (FileNums > 0)
                settings["_59Up.MaxFileNum"] = FileNums.ToString();
            settings["_59Up.FileTypes"] = FileTypes;
            Page.Application[typeof(_59Upload).Name + Page.Request.FilePath] = settings;
        }

        /// <summary>
        /// 输出FileNums个文件上传框、错误消息和版权信息
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Math.Max(FileNums, 1); i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$" + i);
                if (!string.IsNullOrEmpty(FileTypes))
                    writer.AddAttribute("accept", FileTypes);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
            if (uploadProcess != null && uploadProcess.uploadStatus == _59UpProcess.Status.HasError)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.P);
                writer.WriteEncodedText(uploadProcess.ErrorMessage);
                writer.RenderEndTag();
            }
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.WriteEncodedText(CopyRight);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Runs Startup once, before the control type is first used.
        /// </summary>
        static _59Upload()
        {
            _59UpRun.Startup();
        }
    }

    /// <summary>
    /// 已经成功上传的文件信息集合类
    /// </summary>
    public class FileList : List<UploadFile>
    {
        /// <summary>
        /// Inherits all list behaviour; this constructor only runs Startup before the type is first
        /// used.
        /// </summary>
        static FileList()
        {
            _59UpRun.Startup();
        }
    }

    /// <summary>
    /// 已经成功上传文件信息类
    /// </summary>
    public class UploadFile
    {
        #region Field
        private string fileID = Guid.NewGuid().ToString();
        private string fileName;
        private string fileFullPath;
        #endregion

        static UploadFile()
        {
            _59UpRun.Startup();
        }

        #region Property

        /// <summary>
        /// 当前上传文件的GUID
        /// </summary>
        public string ID
        {
            // Read-only: fileID can be assigned only inside UploadFile.
            get { return fileID; }
        }
        /// <summary>
        /// 当前上传文件名称
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// 当前上传文件存储的绝对路径
        /// </summary>
        public string FileFullPath
        {
            get { return fileFullPath; }
            set { fileFullPath = value; }
        }
        #endregion
    }

}
