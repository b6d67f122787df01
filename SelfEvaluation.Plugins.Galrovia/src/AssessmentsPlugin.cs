/*
 * Builds assessments of a response for users other than the response's author. Each public method
 * loads stored assessments through AssessmentRepository and then attaches a fixed set of three
 * agree/disagree questions. These questions are rebuilt in code on every call rather than read
 * from storage. The author of the response gets nothing from either method: null from the single
 * lookup and an empty list from the visible-list lookup.
 */
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.ValueTypes;

namespace SelfEvaluation.Plugins.Galrovia {
    public class AssessmentsPlugin : IAssessmentsPlugin {

        public Assessment GetAssessmentOfResponseFromUser(Response response, User user) {

            // Stays null when the user wrote the response, so callers must handle a null result.
            Assessment assessment = null;

            if (response.User.Id != user.Id) {
                AssessmentRepository repository = new AssessmentRepository();
                assessment = repository.GetAssessmentOfResponseFromUser(response.Id, user.Id);
                // If no assessment is stored yet for this response and user, a fresh one is
                // returned, still linked to both below.
                if (assessment == null) {
                    assessment = new Assessment();
                }
                assessment.Response = response;
                assessment.User = user;

                // Questions are set after loading, so any question objects on a stored assessment
                // are replaced by the fixed set.
                this.AddQuestionsToAssessment(assessment, response);
            }

            return assessment;
        }

        public List<Assessment> GetAssessmentsVisibleByUser(Response response, User user) {
            List<Assessment> list = null;
            if (response.User.Id != user.Id) {
                AssessmentRepository repository = new AssessmentRepository();
                list = repository.GetAssessmentsOfResponse(response.Id);
                foreach (Assessment assessment in list) {
                    this.AddQuestionsToAssessment(assessment, response);
                }
            }
            // The author of the response gets an empty list here rather than null.
            return list ?? new List<Assessment>();
        }

        private void AddQuestionsToAssessment(Assessment assessment, Response response) {

            // Each question text holds a {0} slot that the phrases "agree" and "do not agree" fit
            // into. The default answer is a two-element JSON array whose first element is "agree"
            // and whose second is empty.
            SingleAnswerWithDetailsAssessmentQuestion question01 = new SingleAnswerWithDetailsAssessmentQuestion();
            question01.QuestionText = "I {0} that the description of roles and responsibilities is reflective of this faculty member’s activities.";
            question01.DefaultAnswer = "[\"agree\",\"\"]";
            question01.Choices = new List<string>() { "agree", "do not agree" };
            assessment.Question01 = question01;

            SingleAnswerWithDetailsAssessmentQuestion question02 = new SingleAnswerWithDetailsAssessmentQuestion();
            question02.QuestionText = "I {0} that the goals outlined are appropriate and realistic at this stage of the faculty member’s career.";
            question02.DefaultAnswer = "[\"agree\",\"\"]";
            question02.Choices = new List<string>() { "agree", "do not agree" };
            assessment.Question02 = question02;

            SingleAnswerWithDetailsAssessmentQuestion question03 = new SingleAnswerWithDetailsAssessmentQuestion();
            question03.QuestionText = "I {0} that the contributions and achievements described in this self report are reflective of the faculty member’s contributions and achievements.";
            question03.DefaultAnswer = "[\"agree\",\"\"]";
            question03.Choices = new List<string>() { "agree", "do not agree" };
            assessment.Question03 = question03;
        }
    }
}
