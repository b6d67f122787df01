/*
 * Builds a flat report of users placed in the organizational hierarchy. One SQL batch returns four
 * result sets, loaded into DataTables from a single reader. They are departments, divisions and
 * subdivisions, each optionally narrowed to one id, plus all users except the two administrator
 * types. The tree is then walked in memory: each department's chairs come first, then each
 * division's directly attached users, then the users of that division's subdivisions. Each row
 * records where the user was found and whether that placement is their Primary or Secondary
 * appointment.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    public class UserCountReportItemsQuery : IEntityListQuery<UserCountReportItem>
    {
		private int? _departmentId = null;
		private int? _divisionId = null;
		private int? _subdivisionId = null;
		/// <summary>
		/// When true, users are placed only by their primary division or subdivision.
		/// </summary>
		private bool _excludeSecondary = false;

		public UserCountReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary)
		{
			_departmentId = departmentId;
			_divisionId = divisionId;
			_subdivisionId = subdivisionId;
			_excludeSecondary = excludeSecondary;
		}

		public List<UserCountReportItem> Execute(SqlCommand command)
		{
			// Pull back the complete list of departments, divisions, and subdivisions
			// We'll run through the users and place them in the organizational structure
			StringBuilder sql = new StringBuilder();
			sql.Append("SELECT DISTINCT ");
			sql.Append("    dept.Id, dept.Name ");
			sql.Append("FROM ");
			sql.Append("    Departments dept ");
			sql.Append("WHERE ");
			// ISNULL(@departmentId, Id) turns a NULL parameter into a match on every row, so a
			// missing filter returns all departments; the division and subdivision filters work
			// the same way.
			sql.Append("    Id = ISNULL(@departmentId, Id) ");
			
			sql.Append("SELECT DISTINCT ");
			sql.Append("    div.Id, div.Name, div.DepartmentId ");
			sql.Append("FROM ");
			sql.Append("    Divisions div ");
			sql.Append("WHERE ");
			// Divisions are reached only through their department, so a division whose department
			// is filtered out never appears.
			sql.Append("    Id = ISNULL(@divisionId, Id) ");
			
			sql.Append("SELECT DISTINCT ");
			sql.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
			sql.Append("FROM ");
			sql.Append("    Subdivisions subdiv ");
			sql.Append("WHERE ");
			sql.Append("    Id = ISNULL(@subdivisionId, Id) ");

			sql.Append("SELECT ");
			sql.Append("    u.Id, u.FirstName, u.LastName, u.UserType, ");
			sql.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
			sql.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId ");
			sql.Append("FROM ");
			sql.Append("    Users u ");
			sql.Append("WHERE ");
			// User rows are not narrowed by the parameters; placement is decided in memory.
			sql.Append("    u.UserType <> 'System Administrator' ");
			sql.Append("    AND u.UserType <> 'Faculty Administrator' ");

			command.CommandText = sql.ToString();
			command.Parameters.Add("@departmentId", SqlDbType.Int).Value = 
				DBValue.FromNullableInt(_departmentId);
			command.Parameters.Add("@divisionId", SqlDbType.Int).Value =
				DBValue.FromNullableInt(_divisionId);
			command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value =
				DBValue.FromNullableInt(_subdivisionId);

			// The four Load calls must follow the order of the SELECT statements, because each
			// Load takes the next result set and the reader closes after the last one.
			SqlDataReader reader = command.ExecuteReader();

			DataTable dtDepartments = new DataTable();
			if (!reader.IsClosed)
			{
				dtDepartments.Load(reader);
			}

			DataTable dtDivisions = new DataTable();
			if (!reader.IsClosed)
			{
				dtDivisions.Load(reader);
			}
		
			DataTable dtSubdivisions = new DataTable();
			if (!reader.IsClosed)
			{
				dtSubdivisions.Load(reader);
			}
		
			DataTable dtUsers = new DataTable();
			if (!reader.IsClosed)
			{
				dtUsers.Load(reader);
			}

			reader.Close();

			List<UserCountReportItem> items = new List<UserCountReportItem>();

			foreach (DataRow dept in dtDepartments.Rows)
			{
				// Department Chair children are immediate
				DataRow[] departmentChairs = dtUsers.Select(
					string.Format("DepartmentId = {0} AND UserType = 'Department Chair'", dept["Id"]));
				foreach (DataRow user in departmentChairs)
				{
					UserCountReportItem item = new UserCountReportItem()
					{
						DepartmentId = dept["Id"].ToNullableInt(),
						DepartmentName = dept["Name"].ToString(),
						UserId = user["Id"].ToNullableInt(),
						UserDisplayName = User.ParseDisplayName(user["FirstName"].ToString(), user["LastName"].ToString()),
						UserType = user["UserType"].ToString(),
						AppointmentType = "Primary"
					};

					items.Add(item);
				}
				
				// Non-department chair children may be on the same department as primary or secondary
				DataRow[] divisions = dtDivisions.Select(string.Format("DepartmentId = {0}", dept["Id"]));
				foreach (DataRow div in divisions)
				{
					DataRow[] divUsers = new DataRow[0];
					// A user belongs directly to a division only when they have no subdivision for
					// that appointment, so subdivision members are not listed again under their
					// division.
					if (_excludeSecondary) divUsers = dtUsers.Select(
						string.Format("(PrimaryDivisionId = {0}) AND PrimarySubdivisionId IS NULL", div["Id"]));
					else divUsers = dtUsers.Select(
						string.Format("(PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL) OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL)", div["Id"]));

					foreach (DataRow user in divUsers)
					{
						UserCountReportItem item = new UserCountReportItem();
						item.DepartmentId = dept["Id"].ToNullableInt();
						item.DepartmentName = dept["Name"].ToString();
						item.DivisionId = div["Id"].ToNullableInt();
						item.DivisionName = div["Name"].ToString();
						item.UserId = user["Id"].ToNullableInt();
						item.UserDisplayName = User.ParseDisplayName(user["FirstName"].ToString(), 
							user["LastName"].ToString());
						item.UserType = user["UserType"].ToString();
						// Example: a user with PrimaryDivisionId 5 and SecondaryDivisionId 7
						// appears under division 5 as Primary and, unless excludeSecondary, under
						// division 7 as Secondary. If both ids are equal, Select returns the row
						// once and it is labelled Primary.
						item.AppointmentType = div["Id"].ToNullableInt() == user["PrimaryDivisionId"].ToNullableInt() ? "Primary" : "Secondary";
						items.Add(item);
					}
					
					// Children of sub-divisions
					DataRow[] subdivisions = dtSubdivisions.Select(string.Format("DivisionId = {0}", div["Id"]));
					foreach (DataRow subdiv in subdivisions)
					{
						DataRow[] subdivUsers = new DataRow[0];
						// Subdivision membership alone places the user here; their division ids
						// are not checked.
						if (_excludeSecondary) subdivUsers = dtUsers.Select(string.Format("PrimarySubdivisionId = {0}", subdiv["Id"]));
						else subdivUsers = dtUsers.Select(string.Format("PrimarySubdivisionId = {0} OR SecondarySubdivisionId = {0}", subdiv["Id"]));
						
						foreach (DataRow user in subdivUsers)
						{
							UserCountReportItem item = new UserCountReportItem();
							item.DepartmentId = dept["Id"].ToNullableInt();
							item.DepartmentName = dept["Name"].ToString();
							item.DivisionId = div["Id"].ToNullableInt();
							item.DivisionName = div["Name"].ToString();
							item.SubdivisionId = subdiv["Id"].ToNullableInt();
							item.SubdivisionName = subdiv["Name"].ToString();
							item.UserId = user["Id"].ToNullableInt();
							item.UserDisplayName = User.ParseDisplayName(user["FirstName"].ToString(), user["LastName"].ToString());
							item.UserType = user["UserType"].ToString();
							// Labelled Primary when this subdivision is the user's primary one,
							// otherwise Secondary; a user with equal primary and secondary
							// subdivisions appears once, as Primary.
							item.AppointmentType = subdiv["Id"].ToNullableInt() == user["PrimarySubdivisionId"].ToNullableInt() ? "Primary" : "Secondary";
							items.Add(item);
						}
					}
				}
			}
			// Items follow the walk order: each department's chairs, then for each division its
			// direct users followed by its subdivisions' users.
			return items;
		}
	}
}
