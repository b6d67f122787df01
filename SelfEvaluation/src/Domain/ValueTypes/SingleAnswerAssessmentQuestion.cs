/*
 * Holds a single-answer assessment question: its text, a default answer and the allowed choices.
 */
using System.Collections.Generic;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.ValueTypes
{
    public class SingleAnswerAssessmentQuestion : IAssessmentQuestion
    {
        public string QuestionText { get; set; }
        public string DefaultAnswer { get; set; }
        public List<string> Choices { get; set; }

        public SingleAnswerAssessmentQuestion()
        {
            // Choices starts as an empty list, so code can add to it at once.
            this.Choices = new List<string>();
        }
    }
}
