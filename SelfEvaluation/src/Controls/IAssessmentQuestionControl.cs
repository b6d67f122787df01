/*
 * The mode and answer text that an assessment question control exposes.
 */
namespace SelfEvaluation.Controls
{
    public interface IAssessmentQuestionControl
    {
        QuestionMode Mode { get; set; }
        string Answer { get; set; }
    }
}
