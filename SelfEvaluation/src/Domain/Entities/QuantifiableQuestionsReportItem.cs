/*
 * Holds one row of a quantifiable-questions report: the answered form object and field, the answer
 * as a bool and as text, department, division and subdivision identities with their response
 * counts, and the responding user and response. Nullable ids and counts let a row leave any of
 * these columns empty.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class QuantifiableQuestionsReportItem : IEntity
    {
        public Nullable<int> FormObjectId { get; set; }
        public Nullable<int> FieldId { get; set; }
        /// <summary>
        /// Unlike the other fields this is not nullable, so an unset answer reads as false.
        /// </summary>
        public bool AnswerBool { get; set; }
        public String AnswerString { get; set; }
        public string Details { get; set; }
        public Nullable<int> DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public Nullable<int> DepartmentResponseCount { get; set; }
        public Nullable<int> DivisionId { get; set; }
        public string DivisionName { get; set; }
        public Nullable<int> DivisionResponseCount { get; set; }
        public Nullable<int> SubdivisionId { get; set; }
        public string SubdivisionName { get; set; }
        public Nullable<int> SubdivisionResponseCount { get; set; }
        public Nullable<int> UserId { get; set;  }
        public string UserLogin { get; set; }
        public string UserDisplayName { get; set; }
        public string UserEmail { get; set; }
        public Nullable<int> ResponseId { get; set; }

        public void Save(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotImplementedException();
        }

        public void Delete(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotImplementedException();
        }
    }
}
