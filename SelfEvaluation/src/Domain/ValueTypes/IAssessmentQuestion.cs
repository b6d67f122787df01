/*
 * An assessment question's text and the answer it starts with.
 */
namespace SelfEvaluation.Domain.ValueTypes
{
    public interface IAssessmentQuestion
    {
        string QuestionText { get; set; }
        string DefaultAnswer { get; set; }
    }
}
