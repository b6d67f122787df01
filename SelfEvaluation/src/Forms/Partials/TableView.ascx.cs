/*
 * Renders a table object as a grid of text fields under a header row of column titles, in Build,
 * View or Edit mode, and turns posted text into one ResponseValue per field. The body has
 * Properties.Rows rows of Columns.Count cells and takes fields in row-major order, so Fields is
 * expected to hold rows times columns entries. OnInit also sets each field's Width from the column
 * count before Build or Edit output uses it. SetFormObject must supply a TableObject before OnInit
 * or ParseSubmittedValues read ViewModel.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;
using NHibernate;

namespace SelfEvaluation.Forms.Partials
{
    public partial class TableView : MultipleFieldFormObjectViewBase
    {
        /// <summary>
        /// Table object behind rendering and parsing; it stays null until SetFormObject receives a
        /// TableObject.
        /// </summary>
        private TableObject _viewModel;
        public TableObject ViewModel { get { return _viewModel; } set { _viewModel = value; } }

        /// <summary>
        /// Accepts only a TableObject; any other IFormObject leaves ViewModel as it was.
        /// </summary>
        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is TableObject)
            {
                ViewModel = (TableObject)formObject;
            }
        }

        /// <summary>
        /// Unlike the checkbox group, every field yields a ResponseValue even when its posted text
        /// is empty or missing, so the list length equals Fields.Count.
        /// </summary>
        public override List<ResponseValue> ParseSubmittedValues()
        {
            List<ResponseValue> values = new List<ResponseValue>();

            foreach (TextBoxField field in ViewModel.Fields)
            {
                string sValue = FormFieldHelper.GetValueByFieldId(field.Id, Request.Form);
                ResponseValue value = new ResponseValue();
                value.Evaluation = ViewModel.Evaluation;
                value.Object = ViewModel;
                value.Field = field;
                value.StringValue = sValue;
                values.Add(value);
            }

            return values;
        }

        protected override void OnInit(EventArgs e)
        {
            // Print the header table row.
            this.ltrTableHead.Text = "<tr>";

            foreach (TableObjectColumn column in ViewModel.Properties.Columns)
            {
                this.ltrTableHead.Text += string.Format("<th>{0}</th>", column.Title);
            }

            this.ltrTableHead.Text += "</tr>";

            // Print the main table body.
            int cols = ViewModel.Properties.Columns.Count;
            // The row count comes from the object's properties rather than from the number of
            // fields.
            int rows = ViewModel.Properties.Rows;

            for (int row = 0; row < rows; row++)
            {
                // Every second row, meaning the second, fourth and so on, gets the "alternate"
                // class for striping.
                if (row % 2 == 0)
                {
                    this.phFields.Controls.Add(new Literal() { Text = "<tr>" });
                }
                else
                {
                    this.phFields.Controls.Add(new Literal() { Text = "<tr class=\"alternate\">" });
                }

                for (int col = 0; col < cols; col++)
                {
                    // Row-major index; for example, with 3 columns, row 2, column 1 gives index 7.
                    int fieldIndex = (row * cols) + col;

                    // Only the final cell of each row is marked "last".
                    if (col == cols - 1)
                    {
                        this.phFields.Controls.Add(new Literal() { Text = "<td class=\"last\">" });
                    }
                    else
                    {
                        this.phFields.Controls.Add(new Literal() { Text = "<td>" });
                    }

                    // Splits 690 px evenly among the columns and subtracts 16 per cell using
                    // integer division; 3 columns give 230 - 16 = 214, and 4 give 172 - 16 = 156.
                    // It is set here so both FormBuilderMarkup and the Edit-mode textbox width see
                    // it.
                    ViewModel.Fields[fieldIndex].Properties.Width = (690 / cols) - 16; // Apply padding to the field width.

                    if (Mode == FormObjectMode.Build)
                    {
                        string markup = ViewModel.Fields[fieldIndex].FormBuilderMarkup();
                        Literal ltr = new Literal();
                        ltr.Text = markup;
                        this.phFields.Controls.Add(ltr);
                    }
                    else if (Mode == FormObjectMode.View)
                    {
                        // View mode shows the submitted text HTML-encoded; a field with no
                        // submitted value leaves its cell empty.
                        ResponseValue value = SubmittedValues.Find(x => x.Field.Id == ViewModel.Fields[fieldIndex].Id);
                        if (value != null)
                        {
                            Literal ltr = new Literal();
                            ltr.Text = HttpUtility.HtmlEncode(value.StringValue);
                            this.phFields.Controls.Add(ltr);
                        }
                    }
                    else if (Mode == FormObjectMode.Edit)
                    {
                        TextBox tbField = new TextBox();
                        // The ID uses the same field Id that ParseSubmittedValues looks up in the
                        // posted form.
                        tbField.ID = "Field" + ViewModel.Fields[fieldIndex].Id;
                        tbField.Style.Add("width", ViewModel.Fields[fieldIndex].Properties.Width + "px");

                        ResponseValue value = SubmittedValues.Find(x => x.Field.Id == ViewModel.Fields[fieldIndex].Id);
                        if (value != null)
                        {
                            tbField.Text = value.StringValue;
                        }

                        this.phFields.Controls.Add(tbField);
                    }

                    this.phFields.Controls.Add(new Literal() { Text = "</td>" });
                }

                this.phFields.Controls.Add(new Literal() { Text = "</tr>" });
            }
        }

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
        /// In View mode with no submitted values, the box collapses to zero height with hidden
        /// overflow; otherwise it gets only the bottom margin, so BottomMargin 15 gives
        /// "margin-bottom: 15px;".
        /// </summary>
        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;

            if (Mode == FormObjectMode.View && SubmittedValues.Count == 0)
            {
                styles = string.Format("height: 0px; overflow: hidden;");
            }
            else
            {
                styles = string.Format("margin-bottom: {0}px;", ViewModel.Properties.BottomMargin);
            }

            return styles;
        }
    }
}
