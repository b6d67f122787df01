/*
 * Reads and removes administrator assignments for a single user on top of the NHibernate
 * repository's session. GetForUser uses criteria, and DeleteAllForUser runs raw SQL.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using NHibernate.Transform;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class AdministratorAssignmentRepository : NHibernateRepository<AdministratorAssignment>
    {
        /// <summary>
        /// Returns a list of administrator assignments.
        /// </summary>
        /// <returns></returns>
        public List<AdministratorAssignment> GetForUser(int userId)
        {
            // The four join fetches load Department, Division, Subdivision and User in the same
            // query. DistinctRootEntity then folds the rows those joins repeat back into one
            // entity per assignment.
            var list = Session.CreateCriteria<AdministratorAssignment>()
                .Add(Restrictions.Eq("User.Id", userId))
                .SetFetchMode("Department", NHibernate.FetchMode.Join)
                .SetFetchMode("Division", NHibernate.FetchMode.Join)
                .SetFetchMode("Subdivision", NHibernate.FetchMode.Join)
                .SetFetchMode("User", NHibernate.FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<AdministratorAssignment>()
                .ToList();

            return list ?? new List<AdministratorAssignment>();
        }

        public void DeleteAllForUser(int userId)
        {
            // Runs a native SQL DELETE through the session with a named parameter. UniqueResult is
            // what makes the statement execute, and its return value is discarded.
            Session.CreateSQLQuery("DELETE FROM AdministratorAssignments WHERE UserId = :userId")
                .SetParameter<int>("userId", userId)
                .UniqueResult();
        }
    }
}
