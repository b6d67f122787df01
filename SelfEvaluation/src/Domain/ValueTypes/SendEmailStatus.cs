/*
 * The possible results of sending an email, with Success first.
 */
namespace SelfEvaluation.Domain.ValueTypes
{
    public enum SendEmailStatus
    {
        Success,
        MissingAddress,
        MissingEmailAddress,
        Malformed,
        Invalid
    }
}
