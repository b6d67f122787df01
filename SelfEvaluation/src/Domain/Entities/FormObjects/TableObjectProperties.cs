/*
 * Settings for a table form object: label text and formatting, required and show-when-empty flags,
 * bottom margin, column definitions and row count.
 */
using System.Collections.Generic;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class TableObjectProperties : IFormObjectProperties
    {
        public string LabelText { get; set; }
        public FormObjectLabelFormatting LabelFormatting { get; set; }
        public bool Required { get; set; }
        public bool ShowWhenEmpty { get; set; }
        public int BottomMargin { get; set; }
        public List<TableObjectColumn> Columns { get; set; }
        public int Rows { get; set; }
    }
}
