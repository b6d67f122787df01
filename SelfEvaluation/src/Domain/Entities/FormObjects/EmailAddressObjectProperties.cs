/*
 * Holds the label and layout settings of an email address form object: label text and formatting,
 * whether it is required, whether it shows when empty, label width and margins.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class EmailAddressObjectProperties : IFormObjectProperties
    {
        public string LabelText { get; set; }
        public FormObjectLabelFormatting LabelFormatting { get; set; }
        public bool Required { get; set; }
        public bool ShowWhenEmpty { get; set; }
        public int LabelWidth { get; set; }
        public int LeftMargin { get; set; }
        public int BottomMargin { get; set; }
    }
}
