/*
 * Builds an administrative queue of evaluation responses for one year, filtered by department,
 * primary division and a fragment of the user's last name. For each response it shows who
 * currently holds it. One SQL batch returns the matching responses and, as a second result set,
 * the user at each response's current workflow step. The two sets are paired in memory by response
 * id. View and delete flags on each item depend on the type of the user passed to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class SystemQueueItemsQuery
         :

         IEntityListQuery<SystemQueueItem>
    {
        /// <summary>
        /// Execute reads this user's Id and UserType, so it must not be null.
        /// </summary>
        private User _user = null;
        private int? _yearFilter = null;
        private int? _departmentFilter = null;
        private int? _divisionFilter = null;
        /// <summary>
        /// Matched as a substring of the last name. A null value concatenates to "%%", which
        /// matches any non-null last name.
        /// </summary>
        private string _nameFilter = string.Empty;

        #region IStoredProcedureQuery Members

        public SystemQueueItemsQuery(User user, int? yearFilter, int? departmentFilter,
            int? divisionFilter, string nameFilter)
        {
            _user = user;
            _yearFilter = yearFilter;
            _departmentFilter = departmentFilter;
            _divisionFilter = divisionFilter;
            _nameFilter = nameFilter;
        }

        #endregion

        #region IEntityListQuery<SystemQueueItem> Members

        /// <summary>
        /// The filter clauses are repeated verbatim in both SELECTs so the step rows cover the same
        /// responses as the main rows.
        /// </summary>
        public List<SystemQueueItem> Execute(SqlCommand command)
        {
            StringBuilder strSql = new StringBuilder();

            strSql.Append("SELECT ");
            strSql.Append("    u.Id AS UserId, u.FirstName, u.LastName, r.Id AS ResponseId, r.CvFileName, r.CvStatus, r.Status AS ResponseStatus, e.Id AS EvaluationId, e.Year AS EvaluationYear, ");
            strSql.Append("    dept.Name AS DepartmentName, divPrimary.Name AS PrimaryDivisionName, divSecondary.Name AS SecondaryDivisionName ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].Responses r ");
            strSql.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            strSql.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            strSql.Append("    INNER JOIN [partners].Departments dept ON u.DepartmentId = dept.Id ");
            strSql.Append("    LEFT OUTER JOIN [partners].Divisions divPrimary ON u.PrimaryDivisionId = divPrimary.Id ");
            strSql.Append("    LEFT OUTER JOIN [partners].Divisions divSecondary ON u.SecondaryDivisionId = divSecondary.Id ");

            strSql.Append("WHERE ");
            strSql.Append("    e.Year = @yearFilter ");
            // A null department filter compares the column with itself, so every user who has a
            // department passes.
            strSql.Append("    AND u.DepartmentId = ISNULL(@departmentFilter, u.DepartmentId) ");
            // Both sides are wrapped in ISNULL so users with no primary division still pass when
            // no division filter is given, because NULL = NULL is not true. With a filter of 4,
            // such users compare 0 = 4 and drop out.
            strSql.Append("    AND ISNULL(u.PrimaryDivisionId, 0) = ISNULL(@divisionFilter, ISNULL(u.PrimaryDivisionId, 0)) ");
            strSql.Append("    AND u.LastName LIKE @nameFilter ");


            strSql.Append("SELECT ");
            strSql.Append("    r.Id AS ResponseId, stepUser.Id AS StepUserId, stepUser.UserType AS StepUserType, ");
            strSql.Append("    stepUser.FirstName AS StepUserFirstName, stepUser.LastName AS StepUserLastName ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].Responses r ");
            strSql.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            strSql.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            // Picks the workflow step that matches the response owner, the response's current
            // position and its type, which identifies who the response currently sits with.
            strSql.Append("    INNER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            strSql.Append("    INNER JOIN [partners].Users stepUser ON ws.StepUserId = stepUser.Id ");
            strSql.Append("WHERE ");
            strSql.Append("    e.Year = @yearFilter ");
            strSql.Append("    AND u.DepartmentId = ISNULL(@departmentFilter, u.DepartmentId) ");
            strSql.Append("    AND ISNULL(u.PrimaryDivisionId, 0) = ISNULL(@divisionFilter, ISNULL(u.PrimaryDivisionId, 0)) ");
            strSql.Append("    AND u.LastName LIKE @nameFilter ");
            strSql.Append("ORDER BY ");
            // Sorted newest response id first, which decides which step row FirstOrDefault finds
            // first when a response has several.
            strSql.Append("    ResponseId DESC ");



            command.CommandText = strSql.ToString();
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            command.Parameters.Add("@departmentFilter", SqlDbType.Int).Value = _departmentFilter.ToDbInt();
            command.Parameters.Add("@divisionFilter", SqlDbType.Int).Value = _divisionFilter.ToDbInt();
            // Wrapped in % so LIKE does a contains match; the parameter is sized to 50 characters.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = "%" + _nameFilter + "%";

            DataTable tableResponses = new DataTable();
            DataTable tableSteps = new DataTable();

            using (SqlDataReader dataReader = command.ExecuteReader())
            {
                // DataTable.Load closes the reader after the last result set, so each load first
                // checks that the reader is still open.
                if (!dataReader.IsClosed) tableResponses.Load(dataReader);
                if (!dataReader.IsClosed) tableSteps.Load(dataReader);
                dataReader.Close();
            }

            List<SystemQueueItem> queue = new List<SystemQueueItem>();
            foreach (DataRow row in tableResponses.Rows)
            {
                SystemQueueItem item = new SystemQueueItem();
                item.DepartmentName = DBValue.ToNonNullString(row["DepartmentName"]);
                item.PrimaryDivisionName = DBValue.ToNonNullString(row["PrimaryDivisionName"]);
                item.SecondaryDivisionName = DBValue.ToNonNullString(row["SecondaryDivisionName"]);
                item.UserId = DBValue.ToNullableInt(row["UserId"]);
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.ResponseId = DBValue.ToNullableInt(row["ResponseId"]);
                item.Status = DBValue.ToNonNullString(row["ResponseStatus"]);
                item.CvFileName = DBValue.ToNonNullString(row["CvFileName"]);
                item.CvStatus = row["CvStatus"].ToEnum(CvStatus.Pending);

                // Linear search of the step rows for each response; the first row with the same
                // response id is used.
                DataRow stepRow = tableSteps.AsEnumerable().FirstOrDefault(x => DBValue.ToNullableInt(x["ResponseId"]) == item.ResponseId);


                // Every item can be viewed, while CanDelete is set only when the requesting user's
                // type is exactly "System Administrator".
                item.CanView = true;
                if (_user.UserType == "System Administrator")
                {
                    item.CanDelete = true;
                }

                // Responses with no matching step row leave Level unset.
                if (stepRow != null)
                {
                    // When the current step belongs to the response owner, the level reads "User";
                    // otherwise it shows the step user's type. For example, the result is "User -
                    // " followed by the owner's display name.
                    string level = stepRow["StepUserId"].ToNullableInt() == row["UserId"].ToNullableInt() ?
                        "User" : stepRow["StepUserType"].ToString();
                    string name = User.ParseDisplayName(stepRow["StepUserFirstName"].ToString(), stepRow["StepUserLastName"].ToString());

                    item.Level = string.Format("{0} - {1}", level, name);
                }

                queue.Add(item);
            }

            // Items follow the row order of the first result set, which has no ORDER BY.
            return queue;
        }

        #endregion
    }
}
