/*
 * Renders a checkbox group as an HTML table of LayoutColumns columns in one of three modes (Build
 * shows builder markup, View shows read-only labels, Edit shows live CheckBox controls), and turns
 * posted form data into ResponseValue entries for checked boxes only. SetFormObject must supply a
 * CheckboxesObject before OnInit or ParseSubmittedValues run, since both read ViewModel. Mode and
 * SubmittedValues come from the base class and decide both which controls are built and whether
 * the group is shown in View mode. The protected helpers return HTML strings for an unchecked
 * preview grid, a required marker and the box margins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public partial class CheckboxesView : MultipleFieldFormObjectViewBase
    {
        /// <summary>
        /// Checkbox group behind layout and parsing; it stays null until SetFormObject receives a
        /// CheckboxesObject.
        /// </summary>
        private CheckboxesObject _viewModel;
        public CheckboxesObject ViewModel { get { return _viewModel; } set { _viewModel = value; } }

        /// <summary>
        /// Accepts only a CheckboxesObject; any other IFormObject leaves ViewModel as it was.
        /// </summary>
        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is CheckboxesObject)
            {
                ViewModel = (CheckboxesObject)formObject;
            }
        }

        /// <summary>
        /// Each checked field yields one ResponseValue, and unchecked fields yield nothing, so the
        /// list is empty when no box is checked.
        /// </summary>
        public override List<ResponseValue> ParseSubmittedValues()
        {
            List<ResponseValue> values = new List<ResponseValue>();

            foreach (CheckboxField field in ViewModel.Fields)
            {
                // Browsers post a checked checkbox without a value attribute as "on" and leave
                // unchecked ones out of the form data, which the test below relies on.
                string sValue = FormFieldHelper.GetValueByFieldId(field.Id, Request.Form);

                // Only store values for checked checkboxes.
                if (!string.IsNullOrEmpty(sValue) && sValue.ToLower() == "on")
                {
                    ResponseValue value = new ResponseValue();
                    value.Evaluation = ViewModel.Evaluation;
                    value.Object = ViewModel;
                    value.Field = field;
                    value.BoolValue = true;
                    // Copying the label into StringValue stores the readable choice next to
                    // BoolValue true.
                    value.StringValue = field.Properties.LabelText;
                    values.Add(value);
                }
            }

            return values;
        }

        protected override void OnInit(EventArgs e)
        {
            int cols = ViewModel.Properties.LayoutColumns;
            // Rows are the ceiling of field count over columns; for example, 7 fields in 3 columns
            // give 3 rows, and the last row holds one field and two empty cells.
            int rows = (int)Math.Ceiling((double)ViewModel.Fields.Count / (double)cols);

            this.phField.Controls.Add(new Literal() { Text = "<table>" });

            for (int row = 0; row < rows; row++)
            {
                this.phField.Controls.Add(new Literal() { Text = "<tr>" });
                
                for (int col = 0; col < cols; col++)
                {
                    // Fields fill the grid row by row, so with 3 columns, row 1, column 2 gives
                    // index 5.
                    int fieldIndex = (row * cols) + col;

                    this.phField.Controls.Add(new Literal() { Text = "<td>" });

                    // Cells past the last field remain empty td elements, so every row has exactly
                    // cols cells.
                    if (fieldIndex < ViewModel.Fields.Count)
                    {
                        if (Mode == FormObjectMode.Build)
                        {
                            string markup = ViewModel.Fields[fieldIndex].FormBuilderMarkup();
                            Literal ltr = new Literal();
                            ltr.Text = markup;
                            this.phField.Controls.Add(ltr);
                        }
                        else if (Mode == FormObjectMode.View)
                        {
                            Literal ltr = new Literal();
                            // Matches a submitted value by field Id; a field with no match or with
                            // BoolValue false gets the unchecked class.
                            ResponseValue value = SubmittedValues.Find(x => x.Field.Id == ViewModel.Fields[fieldIndex].Id);
                            string sValue = "<label class=\"checkbox {0}\">" + ViewModel.Fields[fieldIndex].Properties.LabelText + "</label>";
                            if (value != null && value.BoolValue == true)
                                sValue = string.Format(sValue, "checkbox-field-checked");
                            else sValue = string.Format(sValue, "checkbox-field-unchecked");
                            this.phField.Controls.Add(new Literal() { Text = sValue });
                        }
                        else if (Mode == FormObjectMode.Edit)
                        {
                            CheckBox cbField = new CheckBox();
                            // The ID is built from the field Id, the same Id that
                            // ParseSubmittedValues passes to FormFieldHelper.GetValueByFieldId.
                            cbField.ID = "Field" + ViewModel.Fields[fieldIndex].Id;
                            cbField.Text = ViewModel.Fields[fieldIndex].Properties.LabelText;

                            ResponseValue value = SubmittedValues.Find(x => x.Field.Id == ViewModel.Fields[fieldIndex].Id);
                            if (value != null && value.BoolValue == true)
                            {
                                cbField.Checked = true;
                            }

                            this.phField.Controls.Add(cbField);
                        }
                    }

                    this.phField.Controls.Add(new Literal() { Text = "</td>" });
                }

                this.phField.Controls.Add(new Literal() { Text = "</tr>" });
            }

            this.phField.Controls.Add(new Literal() { Text = "</table>" });

            // With no submitted values in View mode, the whole control is hidden unless
            // ShowWhenEmpty is set; even when it stays visible, the table is hidden, so only the
            // surrounding markup appears.
            if (Mode == FormObjectMode.View)
            {
                if (!ViewModel.Properties.ShowWhenEmpty && SubmittedValues.Count == 0)
                {
                    this.Visible = false;
                }
                if (SubmittedValues.Count == 0)
                {
                    this.phField.Visible = false;
                }
            }
        }

        /// <summary>
        /// Builds the same row-major grid as OnInit as a single string, with every box unchecked
        /// via FormFieldHelper.CheckboxMarkup, independent of Mode and submitted values.
        /// </summary>
        protected string CheckboxControlsMarkup()
        {
            string markup = string.Empty;

            int cols = ViewModel.Properties.LayoutColumns;
            int rows = (int)Math.Ceiling((double)ViewModel.Fields.Count / (double)cols);

            markup += "<table>";
            for (int row = 0; row < rows; row++)
            {
                markup += "<tr>";
                for (int col = 0; col < cols; col++)
                {
                    int fieldIndex = (row * cols) + col;
                    markup += "<td>";
                    if (fieldIndex < ViewModel.Fields.Count)
                    {
                        markup += FormFieldHelper.CheckboxMarkup(string.Empty, ViewModel.Fields[fieldIndex].Properties.LabelText, false, string.Empty);
                    }
                    markup += "</td>";
                }
                markup += "</tr>";
            }

            markup += "</table>";

            return markup;
        }

        /// <summary>
        /// Returns an asterisk span when the group is required, otherwise an empty string.
        /// </summary>
        protected string RequiredIndicatorMarkup()
        {
            string markup = string.Empty;

            if (ViewModel.Properties.Required)
            {
                markup += "<span class=\"required-indicator\">*</span>";
            }

            return markup;
        }

        /// <summary>
        /// Left and bottom margins are in pixels; for example, 10 and 20 give "margin-left: 10px;
        /// margin-bottom: 20px;".
        /// </summary>
        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;
            styles = string.Format("margin-left: {0}px; margin-bottom: {1}px;", ViewModel.Properties.LeftMargin, ViewModel.Properties.BottomMargin);

            return styles;
        }
    }
}
