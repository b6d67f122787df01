namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Contains the various properties associated with a ParagraphTextObject form object.
    /// </summary>
    public class ParagraphTextObjectProperties : IFormObjectProperties
    {
        /// <summary>
        /// Gets or sets the label text.
        /// </summary>
        /// <value>The label text.</value>
        public string LabelText { get; set; }

        /// <summary>
        /// Gets or sets the label formatting.
        /// </summary>
        /// <value>The label formatting.</value>
        public FormObjectLabelFormatting LabelFormatting { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [required].
        /// </summary>
        /// <value><c>true</c> if required; otherwise, <c>false</c>.</value>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show when empty].
        /// </summary>
        /// <value><c>true</c> if [show when empty]; otherwise, <c>false</c>.</value>
        public bool ShowWhenEmpty { get; set; }

        /// <summary>
        /// Gets or sets the width of the label.
        /// </summary>
        /// <value>The width of the label.</value>
        public int LabelWidth { get; set; }

        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        /// <value>The left margin.</value>
        public int LeftMargin { get; set; }

        /// <summary>
        /// Gets or sets the bottom margin.
        /// </summary>
        /// <value>The bottom margin.</value>
        public int BottomMargin { get; set; }
    }
}
