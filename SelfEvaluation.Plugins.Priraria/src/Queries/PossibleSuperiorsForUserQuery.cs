/*
 * Builds a native SQL query that returns users flagged CanBeLinkedUser who sit at the given
 * organizational unit or at any level above it, leaving out the given user. Department, division
 * and subdivision form a chain; the first three branches add one OR group per level, from the
 * given unit up to users with no department at all. The same branch conditions pick which named
 * parameters are bound, so the SQL text and the bindings always agree.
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
    public class PossibleSuperiorsForUserQuery : IMultipleEntityQuery<User>
    {
        /// <summary>
        /// Any of these ids may be null; which ones are set, from department down, selects the
        /// shape of the WHERE clause in Execute.
        /// </summary>
        private int? _departmentId;
        private int? _divisionId;
        private int? _subdivisionId;
        private int? _userId;

        public PossibleSuperiorsForUserQuery(int? departmentId, int? divisionId, int? subdivisionId, int? userId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _userId = userId;
        }

        public List<User> Execute(ISession session)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT DISTINCT ");
            queryBuilder.Append("    u.* ");
            queryBuilder.Append("FROM ");
            queryBuilder.Append("    [priraria].Users u ");
            queryBuilder.Append("WHERE ");
            queryBuilder.Append("    CanBeLinkedUser = 1 ");
            // COALESCE turns a null userId into 0, so when no user is given this line excludes
            // only a row whose Id is 0.
            queryBuilder.Append("    AND u.Id <> COALESCE(:userId, 0) ");

            // Full chain: for department 5, division 7, subdivision 9, a candidate matches at
            // (5,7,9), (5,7,none), (5,none,none) or (none,none,none); other subdivisions and
            // divisions of department 5 are left out.
            if (_departmentId != null && _divisionId != null && _subdivisionId != null)
            {
                queryBuilder.Append("    AND (( ");
                queryBuilder.Append("        u.DepartmentId = :departmentId ");
                queryBuilder.Append("        AND u.PrimaryDivisionId = :divisionId ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId = :subdivisionId ");
                queryBuilder.Append("    ) ");
                queryBuilder.Append("    OR ( ");
                queryBuilder.Append("        u.DepartmentId = :departmentId ");
                queryBuilder.Append("        AND u.PrimaryDivisionId = :divisionId ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    ) ");
                queryBuilder.Append("    OR ( ");
                queryBuilder.Append("        u.DepartmentId = :departmentId ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    ) ");
                queryBuilder.Append("    OR ( ");
                queryBuilder.Append("        u.DepartmentId IS NULL ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    )) ");
            }
            else if (_departmentId != null && _divisionId != null && _subdivisionId == null)
            {
                queryBuilder.Append("    AND (( ");
                queryBuilder.Append("        u.DepartmentId = :departmentId ");
                queryBuilder.Append("        AND u.PrimaryDivisionId = :divisionId ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    ) ");
                queryBuilder.Append("    OR ( ");
                queryBuilder.Append("        u.DepartmentId = :departmentId ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    ) ");
                queryBuilder.Append("    OR ( ");
                queryBuilder.Append("        u.DepartmentId IS NULL ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    )) ");
            }
            else if (_departmentId != null && _divisionId == null && _subdivisionId == null)
            {
                queryBuilder.Append("    AND (( ");
                queryBuilder.Append("        u.DepartmentId = :departmentId ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    ) ");
                queryBuilder.Append("    OR ( ");
                queryBuilder.Append("        u.DepartmentId IS NULL ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    )) ");
            }
            else
            {
                // Reached when no department is given or the ids do not form a chain from the top,
                // such as a subdivision without a division; only users with no department,
                // division or subdivision qualify.
                queryBuilder.Append("    AND (( ");
                queryBuilder.Append("        u.DepartmentId IS NULL ");
                queryBuilder.Append("        AND u.PrimaryDivisionId IS NULL ");
                queryBuilder.Append("        AND u.PrimarySubdivisionId IS NULL ");
                queryBuilder.Append("    )) ");
            }

            ISQLQuery q = session.CreateSQLQuery(queryBuilder.ToString());
            // Maps the u.* columns of each row onto a User entity under the alias u.
            q.AddEntity("u", typeof(User));

            // Mirrors the branch conditions above, so each parameter is bound only when its
            // placeholder is in the SQL.
            if (_departmentId != null && _divisionId != null && _subdivisionId != null)
            {
                q.SetParameter("departmentId", _departmentId);
                q.SetParameter("divisionId", _divisionId);
                q.SetParameter("subdivisionId", _subdivisionId);
            }
            else if (_departmentId != null && _divisionId != null && _subdivisionId == null)
            {
                q.SetParameter("departmentId", _departmentId);
                q.SetParameter("divisionId", _divisionId);
            }
            else if (_departmentId != null && _divisionId == null && _subdivisionId == null)
            {
                q.SetParameter("departmentId", _departmentId);
            }
            
            // Bound in every branch because the userId clause is always present; a null value is
            // absorbed by the COALESCE.
            q.SetParameter("userId", _userId);

            // Collapses repeated User instances so each user appears once in the list.
            q.SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity);

            return q.List<User>().ToList();
        }        
    }
}
