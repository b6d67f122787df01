
/*
 * Carries the label text for a checkbox form field.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class CheckboxFieldProperties : IFormFieldProperties
    {
        public string LabelText { get; set; }
    }
}
