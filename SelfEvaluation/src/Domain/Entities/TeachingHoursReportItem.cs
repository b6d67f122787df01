/*
 * A report row holding a user and that user's hours in each work category, with every hours value
 * kept as a string.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class TeachingHoursReportItem : IEntity
    {
        /// <summary>
        /// This is nullable, so a row can carry no user id.
        /// </summary>
        public int? UserId { get; set; }
        public string UserDisplayName { get; set; }
        public string PatientCareHours { get; set; }
        public string TeachingHours { get; set; }
        public string ResearchHours { get; set; }
        public string AdminWorkHours { get; set; }
        public string OtherHours { get; set; }

        /// <summary>
        /// Save and Delete both throw NotSupportedException, so these rows can be built and shown
        /// but never written back through IEntity.
        /// </summary>
        public void Save(SqlCommand command)
        {
            throw new NotSupportedException();
        }

        public void Delete(SqlCommand command)
        {
            throw new NotSupportedException();
        }
    }
}
