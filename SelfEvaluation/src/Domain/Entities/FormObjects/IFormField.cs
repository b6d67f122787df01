/*
 * A field of a form object, with its type, key, name and position within its FormObject, plus its
 * form builder markup and a Clone method.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface IFormField
    {
        int Id { get; set; }
        FormObjectBase FormObject { get; set; }
        string FieldType { get; set; }
        string Key { get; set; }
        string Name { get; set; }
        int Position { get; set; }
        string FormBuilderMarkup();
        IFormField Clone();
    }
}
