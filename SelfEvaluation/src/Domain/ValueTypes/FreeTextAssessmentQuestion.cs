/*
 * A free-text assessment question with its text and default answer.
 */
namespace SelfEvaluation.Domain.ValueTypes
{
    public class FreeTextAssessmentQuestion : IAssessmentQuestion
    {
        public string QuestionText { get; set; }
        public string DefaultAnswer { get; set; }
    }
}
