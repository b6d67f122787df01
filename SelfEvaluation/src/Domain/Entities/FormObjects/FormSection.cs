/*
 * Names the part of a form an object belongs to, or none.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public enum FormSection
    {
        None,
        Evaluation,
        Assessment
    }
}
