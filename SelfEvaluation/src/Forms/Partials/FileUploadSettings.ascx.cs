/*
 * Supplies checkbox markup for the settings panel of a file upload field, built from the flags in
 * ViewModel.Properties through FormFieldHelper.CheckboxMarkup. ViewModel must be assigned before
 * either method runs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public partial class FileUploadSettings : System.Web.UI.UserControl
    {
        #region properties

        private FileUploadObject viewModel;
        public FileUploadObject ViewModel
        {
            get { return this.viewModel; }
            set { this.viewModel = value; }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
        }

        /// <summary>
        /// Emits the bold, italics and underline checkboxes in that order. Each has the "inline"
        /// class and a fixed id that its label's for attribute points to.
        /// </summary>
        protected string LabelFormattingControlsMarkup()
        {
            string output = string.Empty;

            // Bold
            output += FormFieldHelper.CheckboxMarkup("field-label-bold", "Bold", this.ViewModel.Properties.LabelFormatting.Bold, "inline");

            // Italics
            output += FormFieldHelper.CheckboxMarkup("field-label-italics", "Italics", this.ViewModel.Properties.LabelFormatting.Italics, "inline");

            // Underline
            output += FormFieldHelper.CheckboxMarkup("field-label-underline", "Underline", this.ViewModel.Properties.LabelFormatting.Underline, "inline");

            return output;
        }

        /// <summary>
        /// Emits a checkbox with id field-is-required, checked when the field is marked required.
        /// </summary>
        protected string RequiredControlMarkup()
        {
            string output = string.Empty;

            // Required
            output += FormFieldHelper.CheckboxMarkup("field-is-required", "Required", this.ViewModel.Properties.Required, string.Empty);

            return output;
        }
    }
}
