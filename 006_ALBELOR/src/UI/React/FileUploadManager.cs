/*
 * Holds the callbacks for the start and finish of a file upload and whether several files may be
 * chosen; Engine reads that flag and this object's hash code when it writes the file-input markup.
 */
using System;

namespace ALBELOR.UI.React
{
    public class FileUploadManager
    {
        public FileUploadManager(Action<ALBELOR.UI.Web.FileUpload> onFinish, Action<ALBELOR.UI.Web.FileUpload> onStart = null, bool allowMultipleUploads = false)
        {
            this.OnStart = onStart;
            this.OnFinish = onFinish;
            this.AllowMultipleUploads = allowMultipleUploads;
        }
        public Action<ALBELOR.UI.Web.FileUpload> OnStart;
        public Action<ALBELOR.UI.Web.FileUpload> OnFinish;
        public bool AllowMultipleUploads;
    }
}
