/*
 * Builds the HTML pieces of the settings panel for a checkboxes form object. Each method returns a
 * markup string built from the assigned ViewModel. ViewModel must be set before any of these
 * helpers run, because each one reads its Properties or Fields. Checkbox and text box markup comes
 * from FormFieldHelper, while the layout select options and the per-choice rows are concatenated
 * here.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Forms.Partials
{
    public class CheckboxesSettings : System.Web.UI.UserControl
    {
        public CheckboxesObject ViewModel { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }


        //
        // Markup Helpers
        //

        protected string LabelFormattingControlsMarkup()
        {
            string markup = string.Empty;
            // Each formatting flag becomes an inline checkbox, checked according to the current
            // label formatting.
            markup += FormFieldHelper.CheckboxMarkup("field-label-bold", "Bold", this.ViewModel.Properties.LabelFormatting.Bold, "inline");
            markup += FormFieldHelper.CheckboxMarkup("field-label-italics", "Italics", this.ViewModel.Properties.LabelFormatting.Italics, "inline");
            markup += FormFieldHelper.CheckboxMarkup("field-label-underline", "Underline", this.ViewModel.Properties.LabelFormatting.Underline, "inline");
            return markup;
        }

        protected string LayoutControlMarkup()
        {
            string markup = string.Empty;
            Dictionary<string, int> options = new Dictionary<string, int>();
            options.Add("One Column", 1);
            options.Add("Two Column", 2);
            options.Add("Three Column", 3);
            options.Add("Four Column", 4);

            foreach (string option in options.Keys)
            {
                // The option whose value equals LayoutColumns is marked selected; for example,
                // LayoutColumns 3 marks "Three Column". A value outside 1 to 4 marks none of them.
                if (options[option] == this.ViewModel.Properties.LayoutColumns)
                {
                    markup += "<option value=\"" + options[option] + "\" selected=\"true\">" + option + "</option>";
                }
                else
                {
                    markup += "<option value=\"" + options[option] + "\">" + option + "</option>";
                }
            }
            return markup;
        }

        protected string ChoiceControlsMarkup()
        {
            string markup = string.Empty;

            foreach (CheckboxField checkbox in this.ViewModel.Fields)
            {
                // Each checkbox field gets one row keyed by data-field-id. The row holds the
                // field's label text in a text box, with 150 passed as the width argument, plus
                // add and remove buttons.
                markup += "<div data-field-id=\"" + checkbox.Id.ToString() + "\">";

                markup += FormFieldHelper.TextBoxMarkup(string.Empty, checkbox.Properties.LabelText, 150);
                markup += "<span class=\"add-choice-button button-increment\"></span>";
                markup += "<span class=\"remove-choice-button button-decrement\"></span>";

                markup += "</div>";
            }
            return markup;
        }

        protected string RequiredControlMarkup()
        {
            string markup = string.Empty;
            markup += FormFieldHelper.CheckboxMarkup("field-is-required", "Required", this.ViewModel.Properties.Required, string.Empty);
            return markup;
        }

        protected string ShowWhenEmptyControlMarkup()
        {
            string markup = string.Empty;
            markup += FormFieldHelper.CheckboxMarkup("show-when-empty", "Show When Empty", this.ViewModel.Properties.ShowWhenEmpty, string.Empty);
            return markup;
        }
    }
}
