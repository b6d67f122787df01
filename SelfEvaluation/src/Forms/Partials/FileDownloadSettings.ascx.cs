/*
 * Settings control for a file download form object; it builds the file picker's option list as raw
 * HTML. A blank option comes first, followed by every stored form file in filename order. The file
 * whose id equals the view model's FormFileId is marked selected. Filenames are HTML-encoded,
 * while ids are integers and inserted as they are.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Forms.Partials
{
    public class FileDownloadSettings : System.Web.UI.UserControl
    {
        private FileDownloadObject viewModel;
        public FileDownloadObject ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        protected string FilePickerMarkup()
        {
            string markup = string.Empty;
            markup += "<option value=\"\"></option>";
            FormFileRepository formFileRepo = new FormFileRepository();
            var formFiles = formFileRepo.GetAll();
            foreach (var formFile in formFiles)
            {
                // ViewModel and its Properties are read for each file, so both must be set before
                // the markup is rendered.
                if (formFile.Id == ViewModel.Properties.FormFileId)
                {
                    markup += "<option value=\"" + formFile.Id + "\" selected=\"true\">" + HttpUtility.HtmlEncode(formFile.Filename) + "</option>";
                }
                else
                    markup += "<option value=\"" + formFile.Id + "\">" + HttpUtility.HtmlEncode(formFile.Filename) + "</option>";
            }

            return markup;
        }
    }
}
