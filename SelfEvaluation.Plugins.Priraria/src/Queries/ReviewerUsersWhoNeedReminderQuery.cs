/*
 * Finds users who hold the current step, past the first, of some owner's workflow while that
 * owner's evaluation is active, scoped by an optional department, division and subdivision. The
 * scope applies to the owner, on the side that matches the response type, and to the step user on
 * either their primary or their secondary placement. A null filter id switches its condition off,
 * so passing all nulls covers every organizational unit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;
using NHibernate;
using SelfEvaluation.Domain;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    public class ReviewerUsersWhoNeedReminderQuery : IMultipleEntityQuery<User>
    {
        private int? _departmentId = null;
        private int? _divisionId = null;
        private int? _subdivisionId = null;

        public ReviewerUsersWhoNeedReminderQuery(int? departmentId, int? divisionId, int? subdivisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
        }

        public List<User> Execute(ISession session)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT DISTINCT ");
            queryBuilder.Append("    u.* ");
            queryBuilder.Append("FROM ");
            queryBuilder.Append("    [priraria].Users u ");
            queryBuilder.Append("    INNER JOIN [priraria].WorkflowSteps ws ON u.Id = ws.StepUserId ");
            queryBuilder.Append("    INNER JOIN [priraria].Users uOwner ON ws.WorkflowUserId = uOwner.Id ");
            queryBuilder.Append("    INNER JOIN [priraria].Responses r ON uOwner.Id = r.UserId ");
            queryBuilder.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            queryBuilder.Append("WHERE ");
            // r.WorkflowPosition = ws.Position keeps only the step the response currently sits at,
            // and Position > 1 leaves out the first step of each workflow.
            queryBuilder.Append("    ws.Position > 1 AND r.WorkflowPosition = ws.Position ");
            // With :departmentId null the right side becomes ISNULL(uOwner.DepartmentId, 0), equal
            // to the left, so the check always passes; with 4 it requires department 4, and an
            // owner with no department (0 on the left) fails.
            queryBuilder.Append("    AND ISNULL(uOwner.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(uOwner.DepartmentId, 0)) ");
            queryBuilder.Append("    AND (( " );
            queryBuilder.Append("        ISNULL(uOwner.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(uOwner.PrimaryDivisionId, 0)) ");
            queryBuilder.Append("        AND ISNULL(uOwner.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(uOwner.PrimarySubdivisionId, 0)) ");
            // Primary responses are scoped by the owner's primary division and subdivision, and
            // Secondary ones by the secondary pair.
            queryBuilder.Append("        AND r.ResponseType = 'Primary' ");
            queryBuilder.Append("    ) ");
            queryBuilder.Append("    OR ( ");
            queryBuilder.Append("        ISNULL(uOwner.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(uOwner.SecondaryDivisionId, 0)) ");
            queryBuilder.Append("        AND ISNULL(uOwner.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(uOwner.SecondarySubdivisionId, 0)) ");
            queryBuilder.Append("        AND r.ResponseType = 'Secondary' ");
            queryBuilder.Append("    )) ");
            queryBuilder.Append("    AND ISNULL(u.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(u.DepartmentId, 0)) ");
            queryBuilder.Append("    AND (( ");
            // The step user passes if either their primary or their secondary division and
            // subdivision fit the filters.
            queryBuilder.Append("        ISNULL(u.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            queryBuilder.Append("        AND ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            queryBuilder.Append("    ) ");
            queryBuilder.Append("    OR ( ");
            queryBuilder.Append("        ISNULL(u.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            queryBuilder.Append("        AND ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            queryBuilder.Append("    )) ");
            queryBuilder.Append("    AND e.Status = 'Active' ");   // Only send email if the associated user is in an active evaluation.

            ISQLQuery q = session.CreateSQLQuery(queryBuilder.ToString());
            q.AddEntity("u", typeof(User));
            q.SetParameter("departmentId", _departmentId);
            q.SetParameter("divisionId", _divisionId);
            q.SetParameter("subdivisionId", _subdivisionId);
            // The joins can yield one user several times, once per matching step; this keeps a
            // single entity per user.
            q.SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity);

            return q.List<User>().ToList();
        }
    }
}
