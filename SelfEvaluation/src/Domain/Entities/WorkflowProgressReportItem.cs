/*
 * Holds one flat, read-only row of a workflow progress report. A row combines the department,
 * division and subdivision, position and review type, the user, that user's response and meeting
 * date, the primary and secondary delegates, and the user at the current step. Nullable ids and
 * dates allow any of these parts to be absent in a row. Like other report rows it implements
 * IEntity only in form: Save and Delete always throw NotSupportedException.
 */
using System;

using SelfEvaluation.Domain.Mappings;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Entities
{
    public class WorkflowProgressReportItem : IEntity
    {
        public int? DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public int? DivisionId { get; set; }
        public string DivisionName { get; set; }
        public int? SubdivisionId { get; set; }
        public string SubdivisionName { get; set; }
        public string Position { get; set; }

        public string ReviewType { get; set; }

        public int? UserId { get; set; }
        public string UserDisplayName { get; set; }
        public string UserLogin { get; set; }
        public string EmployeeNumber { get; set; }
        public string UserEmail { get; set; }
        public string UserType { get; set; }

        public int? ResponseId { get; set; }
        public string ResponseType { get; set; }

        public DateTime? MeetingDate { get; set; }

        public int? PrimaryDelegateId { get; set; }
        public string PrimaryDelegateDisplayName { get; set; }

        public int? SecondaryDelegateId { get; set; }
        public string SecondaryDelegateDisplayName { get; set; }

        /// <summary>
        /// These fields describe the user tied to the current workflow step, which can differ from
        /// UserId above.
        /// </summary>
        public int? StepUserId { get; set; }
        public string StepUserDisplayName { get; set; }
        public string StepUserType { get; set; }

        public void Save(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotSupportedException();
        }

        public void Delete(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotSupportedException();
        }
    }
}
