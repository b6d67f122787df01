/*
 * Code-behind for the drop-down field settings partial. Its methods build HTML strings from
 * ViewModel: label formatting checkboxes, one editable row per active choice, and the required and
 * show-when-empty checkboxes. ViewModel must be set before these methods run, because each one
 * reads ViewModel.Properties or ViewModel.Field.
 */
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;
using System;
using System.Linq;

namespace SelfEvaluation.Forms.Partials
{
    public partial class DropDownSettings : System.Web.UI.UserControl
    {
        public DropDownObject ViewModel { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected string LabelFormattingControlsMarkup()
        {
            string markup = string.Empty;

            // Label type formatting
            markup += FormFieldHelper.CheckboxMarkup("field-label-bold", "Bold", ViewModel.Properties.LabelFormatting.Bold, "inline");
            // Each label checkbox is rendered inline and starts checked or unchecked from the
            // matching LabelFormatting flag.
            markup += FormFieldHelper.CheckboxMarkup("field-label-italics", "Italics", ViewModel.Properties.LabelFormatting.Italics, "inline");
            markup += FormFieldHelper.CheckboxMarkup("field-label-underline", "Underline", ViewModel.Properties.LabelFormatting.Underline, "inline");

            return markup;
        }

        protected string ChoiceControlsMarkup()
        {
            string markup = string.Empty;

            // Inactive choices are filtered out, so they get no row; with no active choices the
            // result is an empty string.
            foreach (Choice choice in ViewModel.Field.Choices.Where(x => x.Active))
            {
                // data-field-id holds the choice Id, which ties each rendered row back to its
                // choice.
                markup += "<div data-field-id=" + "\"" + choice.Id.ToString() + "\"" + ">";
                markup += FormFieldHelper.TextBoxMarkup(string.Empty, choice.Text, 150);
                // The add and remove spans carry only class names; no behaviour is attached to
                // them here.
                markup += "<span class=\"add-choice-button button-increment\"></span>";
                markup += "<span class=\"remove-choice-button button-decrement\"></span>";
                markup += "</div>";
            }

            return markup;
        }


        protected string RequiredControlMarkup()
        {
            string markup = string.Empty;

            // Required Control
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
