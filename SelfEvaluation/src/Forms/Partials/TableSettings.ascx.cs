/*
 * Code-behind for the table settings partial. Its methods build HTML strings from ViewModel: label
 * formatting checkboxes, one editable row per table column, and the required and show-when-empty
 * checkboxes. ViewModel must be set before these methods run, because each one reads
 * ViewModel.Properties.
 */
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Forms.Partials
{
    public partial class TableSettings : System.Web.UI.UserControl
    {
        public TableObject ViewModel { get; set; }
        
        protected override void OnLoad(EventArgs e)
        {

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

        protected string ColumnControls()
        {
            string markup = string.Empty;

            // Every column gets a row, in list order, with no filtering; an empty Columns list
            // yields an empty string.
            foreach (TableObjectColumn column in ViewModel.Properties.Columns)
            {
                // data-field-id holds the column Id, which ties each rendered row back to its
                // column; the add and remove spans beside it carry only class names.
                markup += "<div data-field-id=" + "\"" + column.Id.ToString() + "\"" + ">";
                markup += FormFieldHelper.TextBoxMarkup(string.Empty, column.Title, 150);
                markup += "<span class=\"add-column-button button-increment\"></span>";
                markup += "<span class=\"remove-column-button button-decrement\"></span>";
                markup += "</div>";
            }

            return markup;
        }


        /// <summary>
        /// Uses the same field-is-required checkbox id as the drop-down settings partial.
        /// </summary>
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

            // Uses the same show-when-empty checkbox id as the drop-down settings partial.
            markup += FormFieldHelper.CheckboxMarkup("show-when-empty", "Show When Empty", ViewModel.Properties.ShowWhenEmpty, string.Empty);

            return markup;
        }
    }
}
