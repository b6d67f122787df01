/*
 * Holds the label and layout settings of a single-line text form object, plus the formatting flags
 * its label shares with other form objects.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class SingleLineTextObjectProperties : IFormObjectProperties
    {
        public string LabelText { get; set; }
        public FormObjectLabelFormatting LabelFormatting { get; set; }
        public bool Required { get; set; }
        public bool ShowWhenEmpty { get; set; }
        public int LabelWidth { get; set; }
        public int LeftMargin { get; set; }
        public int BottomMargin { get; set; }
    }

    /// <summary>
    /// Three independent flags, so a label can be bold, italic and underlined at the same time.
    /// </summary>
    public class FormObjectLabelFormatting
    {
        public bool Bold { get; set; }
        public bool Italics { get; set; }
        public bool Underline { get; set; }
    }
}
