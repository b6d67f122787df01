/*
 * Display control for a file download form object. SetFormObject accepts only a FileDownloadObject
 * and leaves ViewModel unchanged for any other type. The markup helpers read the margins and the
 * chosen file id from ViewModel.Properties, and the file's URL comes from the file-store plugin.
 * ParseSubmittedValues returns an empty list because this object collects no input.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Forms.Partials
{
    public class FileDownloadView : StaticFormObjectViewBase
    {
        private FileDownloadObject viewModel;

        public FileDownloadObject ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is FileDownloadObject)
            {
                this.ViewModel = (FileDownloadObject)formObject;
            }
        }

        public List<ResponseValue> ParseSubmittedValues()
        {
            List<ResponseValue> values = new List<ResponseValue>();
            return values;
        }

        protected string ObjectBoxStyles()
        {
            string s = string.Empty;
            // For LeftMargin 10 and BottomMargin 20, this gives "margin-left: 10px; margin-bottom:
            // 20px;".
            s = string.Format("margin-left: {0}px; margin-bottom: {1}px;", ViewModel.Properties.LeftMargin, ViewModel.Properties.BottomMargin);
            return s;
        }

        protected string FormFileUrl()
        {
            if (ViewModel.Properties.FormFileId.HasValue)
            {
                FormFileRepository formFileRepo = new FormFileRepository();
                FormFile formFile = formFileRepo.GetById(ViewModel.Properties.FormFileId.Value);
                IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                UploadedFileInfo fileInfo = fileStore.GetFormFileFileInfo(formFile);
                // ResolveUrl turns an app-relative URL, such as one starting with "~/", into a
                // path the browser can use.
                return this.ResolveUrl(fileInfo.Url);
            }
            else return string.Empty;
        }
    }
}
