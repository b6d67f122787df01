/*
 * Holds the bottom margin setting of a line-break form object.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class LineBreakObjectProperties : IFormObjectProperties
    {
        public int BottomMargin { get; set; }
    }
}
