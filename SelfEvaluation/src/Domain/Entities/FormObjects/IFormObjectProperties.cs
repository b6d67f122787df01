/*
 * An empty marker interface for the properties of a form object.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface IFormObjectProperties
    {
    }
}
