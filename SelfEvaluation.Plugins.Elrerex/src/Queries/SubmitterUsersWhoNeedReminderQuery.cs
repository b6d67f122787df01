/*
 * Finds the distinct users who have a response still at the first workflow position of an
 * evaluation whose status is Active, optionally narrowed to one department, division and
 * subdivision. The division and subdivision filters are checked against the user's primary unit
 * for Primary responses and against the secondary unit for Secondary responses. The native SQL
 * runs through an NHibernate session and maps the rows back to User entities.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHibernate.Transform;
using NHibernate;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Elrerex.Queries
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

        public List<User> Execute(ISession session)
        {
            #region Query

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("    u.* ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    Users u ");
            sbQuery.Append("    INNER JOIN Responses r ON u.Id = r.UserId ");
            sbQuery.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sbQuery.Append("WHERE ");
            sbQuery.Append("    r.WorkflowPosition = 1 ");
            // Each filter has the form ISNULL(:param, column), so a null parameter compares the
            // column with itself and passes every row. For example, a null departmentId keeps all
            // departments, while departmentId 4 keeps only users in department 4. Reading NULL
            // columns as 0 keeps users without a unit from being dropped when that filter is null.
            sbQuery.Append("    AND ISNULL(u.DepartmentId, 0) = ISNULL(:departmentId, ISNULL(u.DepartmentId, 0)) ");
            sbQuery.Append("    AND (( ");
            sbQuery.Append("        ISNULL(u.PrimaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            sbQuery.Append("        AND ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            sbQuery.Append("        AND r.ResponseType = 'Primary' ");
            sbQuery.Append("    ) ");
            sbQuery.Append("    OR ( ");
            sbQuery.Append("        ISNULL(u.SecondaryDivisionId, 0) = ISNULL(:divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            sbQuery.Append("        AND ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(:subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            sbQuery.Append("        AND r.ResponseType = 'Secondary' ");
            sbQuery.Append("    )) ");
            sbQuery.Append("    AND e.Status = 'Active' ");

            #endregion

            ISQLQuery sqlQuery = session.CreateSQLQuery(sbQuery.ToString());
            // AddEntity maps the u.* columns onto User through the alias u.
            sqlQuery.AddEntity("u", typeof(User));
            sqlQuery.SetParameter<int?>("departmentId", _departmentId);
            sqlQuery.SetParameter<int?>("divisionId", _divisionId);
            sqlQuery.SetParameter<int?>("subdivisionId", _subdivisionId);
            // DistinctRootEntity removes repeated User instances from the list, on top of the SQL
            // DISTINCT.
            sqlQuery.SetResultTransformer(Transformers.DistinctRootEntity);

            return sqlQuery.List<User>().ToList();
        }
    }
}
