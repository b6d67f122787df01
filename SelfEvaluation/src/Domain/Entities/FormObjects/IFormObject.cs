/*
 * A form object of an Evaluation with its type, key and position; the generic form adds a
 * Properties value of the given type.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface IFormObject
    {
        int Id { get; set; }
        string ObjectType { get; set; }
        string ObjectKey { get; set; }
        int Position { get; set; }
        Evaluation Evaluation { get; set; }
        IFormObject Clone();
    }

    public interface IFormObject<TProperties> : IFormObject
    {
        TProperties Properties { get; set; }
    }
}
