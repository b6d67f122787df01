/*
 * Form objects that declare properties but no field.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface IStaticFormObject<TProperties> : IFormObject<TProperties>
    {
    }
}
