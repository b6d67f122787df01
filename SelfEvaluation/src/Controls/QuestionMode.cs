/*
 * The two modes of an assessment question control: Edit or View.
 */
namespace SelfEvaluation.Controls
{
    public enum QuestionMode
    {
        Edit,
        View
    }
}
