/*
 * Finds the users who hold a response's current workflow step beyond position 1, in evaluations
 * with status Active, optionally narrowed to a department, division and subdivision. The native
 * SQL runs through the NHibernate session, maps rows to User entities and removes duplicates. A
 * null filter value turns its condition into a wildcard.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;
using NHibernate;
using NHibernate.Transform;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class ReviewerUsersWhoNeedReminderQuery : IMultipleEntityQuery<User>
    {
        /// <summary>
        /// Each filter may be null, which lets every value through at that level.
        /// </summary>
        int? _departmentId = null;
        int? _divisionId = null;
        int? _subdivisionId = null;

        public ReviewerUsersWhoNeedReminderQuery(int? departmentId, int? divisionId, int? subdivisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
        }

        #region IMultipleEntityQuery<User> Members
        public List<User> Execute(ISession session)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("    u.* ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    [partners].Users u ");
            sqlBuilder.Append("    INNER JOIN [partners].WorkflowSteps ws ON u.Id = ws.StepUserId ");
            sqlBuilder.Append("    INNER JOIN [partners].Users uOwner ON ws.WorkflowUserId = uOwner.Id ");
            sqlBuilder.Append("    INNER JOIN [partners].Responses r ON uOwner.Id = r.UserId ");
            sqlBuilder.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sqlBuilder.Append("WHERE ");
            // ws.Position > 1 leaves out responses still at the first step. Matching
            // r.WorkflowPosition keeps only the step each response currently sits at.
            sqlBuilder.Append("    ws.Position > 1 AND r.WorkflowPosition = ws.Position ");
            // ISNULL(:departmentId, x) falls back to x, so a null parameter makes both sides
            // equal. With departmentId 5, only owners in department 5 pass, and a null owner
            // department compares as 0.
            sqlBuilder.Append("    AND ISNULL(uOwner.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(uOwner.DepartmentId, 0)) ");
            sqlBuilder.Append("    AND (( ");
            // For Primary responses the owner's primary placement is checked; for Secondary
            // responses, the secondary placement. Any other response type fails both branches.
            sqlBuilder.Append("        ISNULL(uOwner.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(uOwner.PrimaryDivisionId, 0)) ");
            sqlBuilder.Append("        AND ISNULL(uOwner.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(uOwner.PrimarySubdivisionId, 0)) ");
            sqlBuilder.Append("        AND r.ResponseType = 'Primary' ");
            sqlBuilder.Append("    ) ");
            sqlBuilder.Append("    OR ( ");
            sqlBuilder.Append("        ISNULL(uOwner.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(uOwner.SecondaryDivisionId, 0)) ");
            sqlBuilder.Append("        AND ISNULL(uOwner.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(uOwner.SecondarySubdivisionId, 0)) ");
            sqlBuilder.Append("        AND r.ResponseType = 'Secondary' ");
            sqlBuilder.Append("    )) ");
            // The reviewer must pass the same filters through either placement, whatever the
            // response type.
            sqlBuilder.Append("    AND ISNULL(u.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(u.DepartmentId, 0)) ");
            sqlBuilder.Append("    AND (( ");
            sqlBuilder.Append("        ISNULL(u.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            sqlBuilder.Append("        AND ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            sqlBuilder.Append("    ) ");
            sqlBuilder.Append("    OR ( ");
            sqlBuilder.Append("        ISNULL(u.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            sqlBuilder.Append("        AND ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            sqlBuilder.Append("    )) ");
            sqlBuilder.Append("    AND e.Status = 'Active' ");

            ISQLQuery query = session.CreateSQLQuery(sqlBuilder.ToString());
            // Maps the columns of u.* onto User; the alias must match the one in the SELECT.
            query.AddEntity("u", typeof(User));
            query.SetParameter<int?>("departmentId", _departmentId);
            query.SetParameter<int?>("divisionId", _divisionId);
            query.SetParameter<int?>("subdivisionId", _subdivisionId);
            // DistinctRootEntity removes repeated User instances in memory, on top of the SQL
            // DISTINCT.
            query.SetResultTransformer(Transformers.DistinctRootEntity);

            return query.List<User>().ToList();
        }
        #endregion
    }
}
