/*
 * Entity holding one user's assessment for a Response. It has three question-and-answer pairs,
 * where each question is an IAssessmentQuestion and each answer is plain text. It also holds
 * nullable creation and modification times and a list of AssessmentValue items.
 */
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.ValueTypes;
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class Assessment : IEntity
    {
        public virtual int Id { get; set; }

        public virtual Response Response { get; set; } // The response/phase this applies to

        public virtual User User { get; set; } // The user for this assessment

        /// <summary>
        /// Each QuestionNN belongs with the AnswerToQuestionNN just below it; the shared number
        /// suffix is the only link between them.
        /// </summary>
        public virtual IAssessmentQuestion Question01 { get; set; }

        public virtual string AnswerToQuestion01 { get; set; }

        public virtual IAssessmentQuestion Question02 { get; set; }

        public virtual string AnswerToQuestion02 { get; set; }

        public virtual IAssessmentQuestion Question03 { get; set; }

        public virtual string AnswerToQuestion03 { get; set; }

        /// <summary>
        /// Nullable, so null stands for a time that was never set.
        /// </summary>
        public virtual DateTime? CreatedOn { get; set; }

        public virtual DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Not set by any constructor here, so it stays null until a caller assigns it.
        /// </summary>
        public virtual System.Collections.Generic.IList<AssessmentValue> AssessmentValues { get; set; }



        public virtual void Save(SqlCommand command)
        {
           
        }

        public virtual void Delete(SqlCommand command)
        {
            
        }
    }
}
