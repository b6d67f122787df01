/*
 * An empty marker interface for the properties of a form field.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface IFormFieldProperties
    {
    }
}
