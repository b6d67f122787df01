/*
 * Code-behind for the settings panel of a checked paragraph form object. Its methods build
 * checkbox markup for the label formatting, required and show-when-empty options, each checkbox
 * pre-set from the matching property of ViewModel.Properties.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public partial class CheckedParagraphSettings : UserControl
    {
        /// <summary>
        /// Must be assigned before the markup methods run, because each of them dereferences it.
        /// </summary>
        public CheckedParagraphObject ViewModel { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Joins three checkbox fragments in a fixed order (bold, italics, underline), each with
        /// the "inline" option.
        /// </summary>
        protected string LabelFormattingControlsMarkup()
        {
            string formattingStr = string.Empty;
            formattingStr += FormFieldHelper.CheckboxMarkup("field-label-bold", "Bold", ViewModel.Properties.LabelFormatting.Bold, "inline");
            formattingStr += FormFieldHelper.CheckboxMarkup("field-label-italics", "Italics", ViewModel.Properties.LabelFormatting.Italics, "inline");
            formattingStr += FormFieldHelper.CheckboxMarkup("field-label-underline", "Underline", ViewModel.Properties.LabelFormatting.Underline, "inline");
            return formattingStr;
        }

        protected string RequiredControlMarkup()
        {
            string checkboxMarkup = string.Empty;
            // Passes an empty string where the formatting checkboxes pass "inline".
            checkboxMarkup += FormFieldHelper.CheckboxMarkup("field-is-required", "Required", ViewModel.Properties.Required, string.Empty);
            return checkboxMarkup;
        }

        protected string ShowWhenEmptyControlMarkup()
        {
            string checkboxMarkup = string.Empty;
            checkboxMarkup += FormFieldHelper.CheckboxMarkup("show-when-empty", "Show When Empty", ViewModel.Properties.ShowWhenEmpty, string.Empty);
            return checkboxMarkup;
        }
    }
}
