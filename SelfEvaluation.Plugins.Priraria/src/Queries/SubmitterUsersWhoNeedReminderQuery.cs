/*
 * Returns the distinct users who have a response at workflow position 1 in an active evaluation,
 * optionally narrowed to a department, division and subdivision. The raw SQL runs through the
 * NHibernate session, and its rows are mapped to User entities and deduplicated by the
 * DistinctRootEntity transformer before being copied into a new list. Primary responses are
 * checked against the user's primary division and subdivision, and secondary responses against the
 * secondary ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using NHibernate;
using NHibernate.Transform;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    /// <summary>
    /// Selects all of the users who have a self-evaluation response pending with the "submitter" step and who are a part of the specified
    /// department/division/subdivision.
    /// </summary>
    public class SubmitterUsersWhoNeedReminderQuery : IMultipleEntityQuery<User>
    {
        /// <summary>
        /// A null value here turns off filtering at that level in the query.
        /// </summary>
        private int? _departmentId = null;
        private int? _divisionId = null;
        private int? _subdivisionId = null;

        public SubmitterUsersWhoNeedReminderQuery(int? departmentId, int? divisionId, int? subdivisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        public List<User> Execute(ISession session)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT DISTINCT ");
            query.Append("    u.* ");
            query.Append("FROM ");
            query.Append("    [priraria].Users u ");
            query.Append("    INNER JOIN [priraria].Responses r ON u.Id = r.UserId ");
            query.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            query.Append("WHERE ");
            query.Append("    r.WorkflowPosition = 1 ");
            // ISNULL(:departmentId, ...) falls back to the user's own value, so a null filter
            // always matches; a filter of 5 keeps only DepartmentId 5, and a null DepartmentId
            // compares as 0.
            query.Append("    AND ISNULL(u.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(u.DepartmentId, 0)) ");
            // Either branch qualifies the user, so one matching response of either type is enough.
            query.Append("    AND (( ");
            query.Append("        ISNULL(u.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            query.Append("        AND ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            query.Append("        AND r.ResponseType = 'Primary' ");
            query.Append("    ) ");
            query.Append("    OR ( ");
            query.Append("        ISNULL(u.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            query.Append("        AND ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            query.Append("        AND r.ResponseType = 'Secondary' ");
            query.Append("    )) ");
            query.Append("    AND e.Status = 'Active' ");

            ISQLQuery q = session.CreateSQLQuery(query.ToString());
            // The alias u binds the selected u.* columns to the User mapping.
            q.AddEntity("u", typeof(User));

            q.SetParameter<int?>("departmentId", _departmentId);
            q.SetParameter<int?>("divisionId", _divisionId);
            q.SetParameter<int?>("subdivisionId", _subdivisionId);
            
            q.SetResultTransformer(Transformers.DistinctRootEntity);

            return q.List<User>().ToList();
        }
    }
}
