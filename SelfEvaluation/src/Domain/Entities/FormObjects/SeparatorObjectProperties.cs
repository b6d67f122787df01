/*
 * Settings for a separator form object, holding only its bottom margin.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class SeparatorObjectProperties : IFormObjectProperties
    {
        public int BottomMargin { get; set; }
    }
}
