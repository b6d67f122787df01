/*
 * Form objects with a single field; the non-generic form needs no type arguments.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface ISingleFieldFormObject : IFormObject
    {
    }

    public interface ISingleFieldFormObject<TField, TProperties> : ISingleFieldFormObject, IFormObject<TProperties>
    {
        TField Field { get; set; }
    }
}
