/*
 * Flat row describing one evaluation for a listing: year, department name and status text, plus
 * flags telling the caller whether edit, delete and copy are allowed for that row.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class EvaluationListItem : IEntity
    {
        public int? EvaluationId { get; set; }
        public int? EvaluationYear { get; set; }
        public string DepartmentName { get; set; }
        public string Status { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }
        public bool CanCopy { get; set; }

        #region IEntity Members

        public void Save(SqlCommand command)
        {
            throw new NotImplementedException();
        }

        public void Delete(SqlCommand command)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
