/*
 * Assessment question made of question text, a default answer and a list of answer choices.
 */
using System.Collections.Generic;

namespace SelfEvaluation.Domain.ValueTypes
{
    public class SingleAnswerWithDetailsAssessmentQuestion : IAssessmentQuestion
    {
        public string QuestionText { get; set; }
        public string DefaultAnswer { get; set; }
        public List<string> Choices { get; set; }

        public SingleAnswerWithDetailsAssessmentQuestion()
        {
            // Choices starts empty rather than null, so callers can add to it at once.
            Choices = new List<string>();
        }


    }
}
