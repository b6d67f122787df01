/*
 * Loads the distinct users who have a response at workflow position 1 in an active evaluation,
 * narrowed by an optional department, division and subdivision id. The constructor stores the
 * three filters, and Execute binds them into a native SQL query whose u.* columns are mapped back
 * to User entities.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHibernate;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class SubmitterUsersWhoNeedReminderQuery : IMultipleEntityQuery<User>
    {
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
        /// Executes query against the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public List<User> Execute(ISession session)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT ");
            sb.Append("    u.* ");
            sb.Append("FROM ");
            sb.Append("    [partners].Users u ");
            sb.Append("    INNER JOIN [partners].Responses r ON u.Id = r.UserId ");
            sb.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sb.Append("WHERE ");
            sb.Append("    r.WorkflowPosition = 1 ");
            // Each filter uses the same pattern. A null parameter makes ISNULL fall back to the
            // column itself, so the test always holds. A value requires a match, with a missing id
            // on the user read as 0. For example, departmentId 5 keeps only users in department 5,
            // while null keeps users in any department or in none.
            sb.Append("    AND ISNULL(u.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(u.DepartmentId, 0)) ");
            // The division and subdivision filters test the primary appointment columns for
            // Primary responses and the secondary columns for Secondary responses. A user
            // therefore passes through whichever appointment the response belongs to.
            sb.Append("    AND (( ");
            sb.Append("        ISNULL(u.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            sb.Append("        AND ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            sb.Append("        AND r.ResponseType = 'Primary' ");
            sb.Append("    ) ");
            sb.Append("    OR ( ");
            sb.Append("        ISNULL(u.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            sb.Append("        AND ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            sb.Append("        AND r.ResponseType = 'Secondary' ");
            sb.Append("    )) ");
            sb.Append("    AND e.Status = 'Active' ");

            ISQLQuery query = session.CreateSQLQuery(sb.ToString());
            query.AddEntity("u", typeof(User));
            query.SetParameter<int?>("departmentId", _departmentId);
            query.SetParameter<int?>("divisionId", _divisionId);
            query.SetParameter<int?>("subdivisionId", _subdivisionId);
            // DistinctRootEntity collapses repeated User instances in the mapped result, on top of
            // the SQL DISTINCT.
            query.SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity);
            return query.List<User>().ToList();
        }
    }
}
