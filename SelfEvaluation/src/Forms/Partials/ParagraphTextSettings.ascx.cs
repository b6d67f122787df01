/*
 * Builds HTML checkbox markup for a paragraph-text object's settings: bold, italics and underline
 * for the label, plus required and show-when-empty. Each box is pre-checked from
 * ViewModel.Properties through FormFieldHelper.CheckboxMarkup, so ViewModel must be set before any
 * of these methods run.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public partial class ParagraphTextSettings : UserControl
    {
        private ParagraphTextObject _viewModel;
        public ParagraphTextObject ViewModel { get { return _viewModel; } set { _viewModel = value; } }

        /// <summary>
        /// Only calls the base class, so loading adds nothing beyond standard UserControl behavior.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected string LabelFormattingControlsMarkup()
        {
            string markup = string.Empty;

            // The three formatting boxes pass "inline" as the last argument, while the required
            // and show-when-empty boxes pass an empty string.
            markup += FormFieldHelper.CheckboxMarkup("field-label-bold", "Bold", ViewModel.Properties.LabelFormatting.Bold, "inline");
            markup += FormFieldHelper.CheckboxMarkup("field-label-italics", "Italics", ViewModel.Properties.LabelFormatting.Italics, "inline");
            markup += FormFieldHelper.CheckboxMarkup("field-label-underline", "Underline", ViewModel.Properties.LabelFormatting.Underline, "inline");

            return markup;
        }

        protected string RequiredControlMarkup()
        {
            string markup = string.Empty;

            markup += FormFieldHelper.CheckboxMarkup("field-is-required", "Required", ViewModel.Properties.Required, string.Empty);

            return markup;
        }

        protected string ShowWhenEmptyControlMarkup()
        {
            string markup = string.Empty;

            markup += FormFieldHelper.CheckboxMarkup("show-when-empty", "Show When Empty", ViewModel.Properties.ShowWhenEmpty, string.Empty);

            return markup;
        }
    }
}
