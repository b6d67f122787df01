using System;
using System.Collections.Generic;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Plugins.Partners
{
	/// <summary>
	/// Plugin for the Partners site that handles the assessment system functionality.
	/// </summary>
	public class AssessmentsPlugin : IAssessmentsPlugin
	{
		#region IAssessmentsPlugin Members

		/// <summary>
		/// Gets the assessment of a given response made by a given user
		/// </summary>
		/// <param name="response">The response</param>
		/// <param name="user">The user</param>
		/// <returns>The corresponding assessment</returns>
		public Assessment GetAssessmentOfResponseFromUser(Response response, User user)
		{
			// Stays null when the user owns the response; nobody receives an assessment of their
			// own response.
			Assessment assessment = null;

			if (response.User.Id != user.Id)
			{
				AssessmentRepository repository = new AssessmentRepository();
				assessment = repository.GetAssessmentOfResponseFromUser(response.Id, user.Id);

				if (assessment == null)
				{
					// No stored assessment yet, so a new empty one is returned and the caller
					// always gets an object to fill.
					assessment = new Assessment();
				}

				assessment.Response = response;
				assessment.User = user;

				// Questions are not loaded from the repository; they are attached anew on every
				// call, replacing any Question03 already set.
				this.AddQuestionsToAssessment(assessment, response);
			}

			return assessment;
		}

		/// <summary>
		/// Gets a list of assessments of a given response visible by a given user
		/// </summary>
		/// <param name="response">The response</param>
		/// <param name="user">The user</param>
		/// <returns>The corresponding list of assessments</returns>
		public List<Assessment> GetAssessmentsVisibleByUser(Response response, User user)
		{
			List<Assessment> assessments = null;

			if (response.User.Id != user.Id)
			{
				AssessmentRepository repository = new AssessmentRepository();
				assessments = repository.GetAssessmentsOfResponse(response.Id);

				foreach (Assessment assessment in assessments)
				{
					this.AddQuestionsToAssessment(assessment, response);
				}
			}

			// The owner gets an empty list rather than null.
			return assessments ?? new List<Assessment>();
		}
		private void AddQuestionsToAssessment(Assessment assessment, Response response)
		{
			// Assessment Question 3
			SingleAnswerWithDetailsAssessmentQuestion question03 = new SingleAnswerWithDetailsAssessmentQuestion();
			question03.QuestionText = "I {0} that the contributions and achievements described in this self report are reflective of the faculty member’s contributions and achievements.";
			// Verbatim string with doubled quotes, so the stored value is the JSON array
			// ["agree",""]: the first choice followed by an empty string.
			question03.DefaultAnswer = @"[""agree"",""""]";
			question03.Choices = new List<String>()
				{
					"agree",
					"do not agree"
				};
			assessment.Question03 = question03;
		}

		#endregion
	}
}
