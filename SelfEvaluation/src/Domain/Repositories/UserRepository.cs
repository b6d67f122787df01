/*
 * Reads User entities through the NHibernate session passed to the NHibernateRepository base. Most
 * lookups are Criteria queries that filter on login, organizational unit or UserType and eagerly
 * fetch delegate and organizational associations in the same query. The filtered GetAll and the
 * faculty-administrator queries join through AdministratorAssignments, with DistinctRootEntity
 * collapsing the repeated rows that join yields where it is applied. The last two methods use
 * native SQL to match an administrator's assignments against the department, division and
 * subdivision recorded on each user.
 */
namespace SelfEvaluation.Domain.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using NHibernate.Criterion;
    using NHibernate.Transform;
    using SelfEvaluation.Domain.Entities;

    public class UserRepository : NHibernateRepository<User>
    {
        public UserRepository()
        {
        }

        /// <summary>
        /// The session handed to the base class is the one every query here reads through
        /// this.Session.
        /// </summary>
        public UserRepository(NHibernate.ISession session)
            : base(session)
        {
        }

        #region Public Methods
        /// <summary>
        /// Returns null when no login matches; UniqueResult throws if more than one row matches the
        /// login.
        /// </summary>
        public User GetByLogin(string login)
        {
            var user = this.Session.CreateCriteria<User>()
                .Add(Restrictions.Eq("Login", login))
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("Department", NHibernate.FetchMode.Eager)
                .SetFetchMode("Division", NHibernate.FetchMode.Eager)
                .SetFetchMode("Subdivision", NHibernate.FetchMode.Eager)
                .UniqueResult<User>();

            return user;
        }

        /// <summary>
        /// Order("LastName", true) sorts ascending; only Department, PrimaryDivision and both
        /// delegates are fetched eagerly, unlike GetByLogin.
        /// </summary>
        public override List<User> GetAll()
        {
            return this.Session.CreateCriteria<User>()
                .AddOrder(new NHibernate.Criterion.Order("LastName", true))
                .SetFetchMode("Department", NHibernate.FetchMode.Eager)
                .SetFetchMode("PrimaryDivision", NHibernate.FetchMode.Eager)
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .List<User>()
                .ToList();
        }

        /// <summary>
        /// Each non-null argument adds one restriction and the criteria ANDs them, so passing all
        /// nulls returns every user; e.g. departmentId 3 with name "Sm" keeps users in department
        /// 3, directly or through an assignment, whose last name starts with "Sm".
        /// </summary>
        public List<User> GetAll(int? departmentId, int? divisionId, int? subdivisionId, string name)
        {
            // A left outer join keeps users with no assignments in the results, while the "aa"
            // alias lets an administrator match a unit through an assignment rather than their own
            // fields.
            NHibernate.ICriteria c = this.Session.CreateCriteria<User>().CreateAlias("AdministratorAssignments", "aa", NHibernate.SqlCommand.JoinType.LeftOuterJoin);

            if (departmentId.HasValue)
                c.Add(Restrictions.Or(Restrictions.Eq("Department.Id", departmentId), Restrictions.Eq("aa.Department.Id", departmentId)));

            if (divisionId.HasValue)
                c.Add(
                    Restrictions.Or(
                        Restrictions.Or(
                            Restrictions.Eq("PrimaryDivision.Id", divisionId),
                            Restrictions.Eq("SecondaryDivision.Id", divisionId)),
                        Restrictions.Eq("aa.Division.Id", divisionId)
                    )
                );

            if (subdivisionId.HasValue)
                c.Add(
                    Restrictions.Or(
                        Restrictions.Or(
                            Restrictions.Eq("PrimarySubdivision.Id", subdivisionId),
                            Restrictions.Eq("SecondarySubdivision.Id", subdivisionId)),
                        Restrictions.Eq("aa.Subdivision.Id", subdivisionId)
                    )
                );

            // The name is used as a LIKE prefix, so any % or _ it contains act as wildcards.
            if (!string.IsNullOrEmpty(name))
                c.Add(Restrictions.Like("LastName", name + "%"));

            // The join yields one row per assignment, so DistinctRootEntity is needed to return
            // each user once; it removes duplicates in memory after the rows are read.
            return c.AddOrder(new NHibernate.Criterion.Order("LastName", true))
                .SetFetchMode("Department", NHibernate.FetchMode.Eager)
                .SetFetchMode("PrimaryDivision", NHibernate.FetchMode.Eager)
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity)
                .List<User>()
                .ToList();
        }

        /// <summary>
        /// No ordering is applied, so when several chairs match, which one comes first is left to
        /// the database; null when none match.
        /// </summary>
        public User GetDepartmentChair(int departmentId)
        {
            var chair = this.Session.CreateCriteria<User>()
                .Add(Restrictions.And(Restrictions.Eq("Department.Id", departmentId), Restrictions.Eq("UserType", "Department Chair")))
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .List<User>()
                .FirstOrDefault();

            return chair;
        }

        /// <summary>
        /// Same filter as GetDepartmentChair but returns every match, or an empty list.
        /// </summary>
        public List<User> GetDepartmentChairs(int departmentId)
        {
            var chairs = this.Session.CreateCriteria<User>()
                .Add(Restrictions.And(Restrictions.Eq("Department.Id", departmentId), Restrictions.Eq("UserType", "Department Chair")))
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .List<User>()
                .ToList();

            return chairs;
        }

        /// <summary>
        /// A user matches if either the primary or the secondary division equals divisionId, and
        /// UserType must also be "Division Chief".
        /// </summary>
        public List<User> GetDivisionChiefs(int divisionId)
        {
            var chiefs = this.Session.CreateCriteria<User>()
                .Add(Restrictions.And(Restrictions.Or(Restrictions.Eq("PrimaryDivision.Id", divisionId), Restrictions.Eq("SecondaryDivision.Id", divisionId)), Restrictions.Eq("UserType", "Division Chief")))
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .List<User>()
                .ToList();

            return chiefs;
        }

        /// <summary>
        /// Filters only on the user's own Department.Id, so assignment-based membership is not
        /// considered.
        /// </summary>
        public List<User> GetUsersInDepartment(int departmentId)
        {
            var users = this.Session.CreateCriteria<User>().Add(Restrictions.Eq("Department.Id", departmentId))
                .SetFetchMode("PrimaryDelegate", NHibernate.FetchMode.Eager)
                .SetFetchMode("SecondaryDelegate", NHibernate.FetchMode.Eager)
                .List<User>().ToList();

            return users;
        }

        /// <summary>
        /// CreateAlias defaults to an inner join, which excludes users with no assignments; the
        /// distinct transformer collapses users holding several assignments.
        /// </summary>
        public List<User> GetFacultyAdministrators()
        {
            //Get users with any administrator assignments.
            var admins = this.Session.CreateCriteria<User>()
                .CreateAlias("AdministratorAssignments", "aa")
                .SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity)
                .List<User>().ToList();

            return admins;
        }

        /// <summary>
        /// No DistinctRootEntity is applied here, so a user appears once per assignment that
        /// matches the division.
        /// </summary>
        public List<User> GetFacultyAdministratorsForDivision(int divisionId)
        {
            //Get users with any administrator assignments for the specified division.
            var admins = this.Session.CreateCriteria<User>()
                .CreateAlias("AdministratorAssignments", "aa")
                .Add(Restrictions.Eq("aa.Division.Id", divisionId))
                .List<User>().ToList();

            return admins;
        }

        /// <summary>
        /// Like the division variant, a user appears once per matching subdivision assignment.
        /// </summary>
        public List<User> GetFacultyAdministratorsForSubdivision(int subdivisionId)
        {
            //Get users with any administrator assignments for the specified subdivision.
            var admins = this.Session.CreateCriteria<User>()
                .CreateAlias("AdministratorAssignments", "aa")
                .Add(Restrictions.Eq("aa.Subdivision.Id", subdivisionId))
                .List<User>().ToList();

            return admins; 
        }

        /// <summary>
        /// Finds users whose department and primary division and subdivision exactly match one of
        /// the given administrator's assignments, limited to chairs, chiefs, or linkable users.
        /// </summary>
        public List<User> GetAliasesForFacultyAdministrator(int userId)
        {
            List<User> results = null;
            var sqlBuilder = new System.Text.StringBuilder();
            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("    u.* ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    AdministratorAssignments aa ");
            sqlBuilder.Append("    INNER JOIN Users fau ON aa.UserId = fau.Id ");
            // ISNULL(..., 0) lets a missing value match a missing value: an assignment for
            // department 5 with no division and no subdivision matches only users in department 5
            // with no primary division and no primary subdivision.
            sqlBuilder.Append("    INNER JOIN Users u ON aa.DepartmentId = u.DepartmentId ");
            sqlBuilder.Append("        AND ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
            sqlBuilder.Append("        AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0) ");
            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append("    aa.UserId = :userId ");
            sqlBuilder.Append("    AND (u.UserType = 'Department Chair' ");
            sqlBuilder.Append("        OR u.UserType = 'Division Chief' ");
            sqlBuilder.Append("        OR u.UserType = 'Subdivision Chief' ");
            // fau is the administrator's own row, so this branch admits any user flagged
            // CanBeLinkedUser only when that administrator has CanAssumeDelegateRole set.
            sqlBuilder.Append("        OR (fau.CanAssumeDelegateRole = 1 AND u.CanBeLinkedUser = 1))");

            // AddEntity maps the u.* columns onto User, and userId is bound as a parameter rather
            // than spliced into the SQL text.
            results = this.Session.CreateSQLQuery(sqlBuilder.ToString()).AddEntity("user", typeof(User))
                .SetParameter("userId", userId).List<User>().ToList();

            return results ?? new List<User>();
        }

        /// <summary>
        /// Uses the same assignment-to-user join as GetAliasesForFacultyAdministrator but without
        /// the UserType filter, returning every user whose department, primary division and primary
        /// subdivision match one of the administrator's assignments.
        /// </summary>
        public List<User> GetUsersInFacultyAdministratorPurview(int userId)
        {
            List<User> results = null;
            var sqlBuilder = new System.Text.StringBuilder();
            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("    u.* ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    AdministratorAssignments aa ");
            sqlBuilder.Append("    INNER JOIN Users fau ON aa.UserId = fau.Id ");
            sqlBuilder.Append("    INNER JOIN Users u ON aa.DepartmentId = u.DepartmentId ");
            sqlBuilder.Append("        AND ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
            sqlBuilder.Append("        AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0) ");
            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append("    aa.UserId = :userId ");

            results = this.Session.CreateSQLQuery(sqlBuilder.ToString()).AddEntity("user", typeof(User))
                .SetParameter("userId", userId).List<User>().ToList();

            return results ?? new List<User>();
        }
        #endregion
    }
}
