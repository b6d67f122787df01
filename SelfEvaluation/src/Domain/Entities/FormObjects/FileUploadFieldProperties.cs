/*
 * Settings for a file upload field; it holds only a width.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class FileUploadFieldProperties : IFormFieldProperties
    {
        public int Width { get; set; }
    }
}
