/*
 * Finds reviewers to remind. These are users who hold the workflow step that an owner's response
 * in an active evaluation currently sits at, beyond the first step. Department, division and
 * subdivision are optional filters applied to both the response owner and the reviewer. A native
 * SQL query is mapped back to User entities, and duplicate entities are removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins.Galrovia.Queries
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
            StringBuilder query = new StringBuilder();

            query.Append("SELECT DISTINCT ");
            query.Append("    u.* ");
            query.Append("FROM ");
            query.Append("    Users u ");
            query.Append("    INNER JOIN WorkflowSteps ws ON u.Id = ws.StepUserId ");
            query.Append("    INNER JOIN Users uOwner ON ws.WorkflowUserId = uOwner.Id ");
            query.Append("    INNER JOIN Responses r ON uOwner.Id = r.UserId ");
            query.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            query.Append("WHERE ");
            // Position > 1 leaves out the first step, which belongs to the submitter. Those users
            // are found by the submitter reminder query.
            query.Append("    ws.Position > 1 AND r.WorkflowPosition = ws.Position ");
            // Optional filter pattern: a null parameter makes both sides the column's own value
            // (NULL read as 0), so the row always passes. With departmentId 5, a row whose
            // DepartmentId is NULL compares 0 with 5 and is dropped.
            query.Append("    AND ISNULL(uOwner.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(uOwner.DepartmentId, 0)) ");
            query.Append("    AND (( ");
            query.Append("        ISNULL(uOwner.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(uOwner.PrimaryDivisionId, 0)) ");
            query.Append("        AND ISNULL(uOwner.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(uOwner.PrimarySubdivisionId, 0)) ");
            // The owner's primary unit must match for a Primary response, and the secondary unit
            // for a Secondary response.
            query.Append("        AND r.ResponseType = 'Primary' ");
            query.Append("    ) ");
            query.Append("    OR ( ");
            query.Append("        ISNULL(uOwner.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(uOwner.SecondaryDivisionId, 0)) ");
            query.Append("        AND ISNULL(uOwner.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(uOwner.SecondarySubdivisionId, 0)) ");
            query.Append("        AND r.ResponseType = 'Secondary' ");
            query.Append("    )) ");
            // The same filters applied to the reviewer. Here there is no response-type condition,
            // so either the primary or the secondary unit may match.
            query.Append("    AND ISNULL(u.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(u.DepartmentId, 0)) ");
            query.Append("    AND (( ");
            query.Append("        ISNULL(u.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            query.Append("        AND ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            query.Append("    ) ");
            query.Append("    OR ( ");
            query.Append("        ISNULL(u.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            query.Append("        AND ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            query.Append("    )) ");
            query.Append("    AND e.Status = 'Active' ");

            ISQLQuery q = session.CreateSQLQuery(query.ToString());
            q.AddEntity("u", typeof(User));
            q.SetParameter<int?>("departmentId", _departmentId);
            q.SetParameter<int?>("divisionId", _divisionId);
            q.SetParameter<int?>("subdivisionId", _subdivisionId);
            // SELECT DISTINCT works on rows. DistinctRootEntity also collapses repeated User
            // instances in the mapped result.
            q.SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity);

            return q.List<User>().ToList<User>();
        }
    }
}
