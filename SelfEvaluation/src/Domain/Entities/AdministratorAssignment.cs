/*
 * Entity linking one User to a Department, Division and Subdivision through settable references,
 * and implementing IEntity's Save and Delete, which each take a SqlCommand.
 */
using SelfEvaluation.Helpers;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    /// <summary>
    /// Represents the assignment of an administrator to a department, division, and/or subdivision.
    /// </summary>
    public class AdministratorAssignment : IEntity
    {
        public virtual int Id { get; set; }

        /// <summary>
        /// User, Department, Division and Subdivision are set independently; nothing here requires
        /// any of them to be set or to agree with the others.
        /// </summary>
        public virtual User User { get; set; }

        public virtual Department Department { get; set; }

        public virtual Division Division { get; set; }

        public virtual Subdivision Subdivision { get; set; }

        #region - Public Methods -

        public virtual void Save(SqlCommand command)
        {
        }

        public virtual void Delete(SqlCommand command)
        {
        }

        #endregion

    }
}
