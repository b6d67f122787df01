/*
 * Settings for a file download form object: a label, an optional form file id and two margins.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class FileDownloadObjectProperties : IFormObjectProperties
    {
        public string LabelText { get; set; }
        public int? FormFileId { get; set; }
        public int LeftMargin { get; set; }
        public int BottomMargin { get; set; }
    }
}
