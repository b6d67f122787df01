/*
 * Builds assessments of a response for a user other than its author, loading stored assessments
 * through AssessmentRepository and attaching a fixed agree/disagree question to each one. Both
 * public methods first compare the response owner's Id with the requester's Id and do nothing else
 * on a match. Only the single-assessment path links the response and the user onto the assessment
 * it returns.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Elrerex
{
    ///<summary>
    ///Assessment plugin class.
    ///</summary>
    public class AssessmentsPlugin : IAssessmentsPlugin
    {
        public Assessment GetAssessmentOfResponseFromUser(Response response, User user)
        {
            // Stays null when the requester wrote the response, so callers get null rather than an
            // assessment in that case.
            Assessment assessment = null;

            if (response.User.Id != user.Id)
            {
                var repo = new AssessmentRepository();
                assessment = repo.GetAssessmentOfResponseFromUser(response.Id, user.Id);
                // With no stored assessment a blank one is made, so a non-owner always gets an
                // object carrying the response, the user and the question.
                if (assessment == null)
                    assessment = new Assessment();
                assessment.Response = response;
                assessment.User = user;

                // add assessment questions
                AddQuestionsToAssessment(assessment, response);
            }

            return assessment;
        }

        public List<Assessment> GetAssessmentsVisibleByUser(Response response, User user)
        {
            List<Assessment> assessments = null;

            // make sure requester is NOT user in response (i.e. can only assess other people's responses)
            if (response.User.Id != user.Id)
            {
                var repo = new AssessmentRepository();
                assessments = repo.GetAssessmentsOfResponse(response.Id);

                // add assessment questions
                foreach (var assessment in assessments)
                {
                    AddQuestionsToAssessment(assessment, response);
                }
            }

            // Turns the owner case, where assessments was never assigned, into an empty list.
            return assessments == null ? new List<Assessment>() : assessments;
        }

        /// <summary>
        /// Replaces Question03 on each call, so running it again on an already loaded assessment
        /// leaves the same single question in place.
        /// </summary>
        private void AddQuestionsToAssessment(Assessment assessment, Response response)
        {
            var q3 = new SingleAnswerWithDetailsAssessmentQuestion();

            q3.QuestionText = "I {0} that the contributions and achievements described in this self report are reflective of the faculty member’s contributions and achievements.";
            // A JSON array of two strings: the chosen choice, which matches the first entry of
            // Choices, and an empty details text.
            q3.DefaultAnswer = "[\"agree\",\"\"]";
            q3.Choices = new List<string>() { "agree", "do not agree" };

            assessment.Question03 = q3;

        }

    }

}
