/*
 * Renders a user count report for system or faculty administrators as a table tree of department,
 * division and subdivision sections. OnPreInit loads the session user and redirects anyone else.
 * OnInit reads the chosen department, division and subdivision ids from the posted form, falling
 * back to the query string. OnLoad rebuilds the three cascading lists from active entities,
 * limited by the user's administrator assignments, and may replace each chosen id with what its
 * list really selects. The Run click then gets report items from the administration plugin and
 * writes rows through DepartmentRows, DivisionRows and SubdivisionRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Admin.Reports
{
    public partial class UserCount : Page
    {
        /// <summary>
        /// Set in OnPreInit; later steps read its Id and UserType without a null check, so they
        /// depend on the redirect having stopped the request first.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Written in OnInit, possibly changed by the Populate methods in OnLoad, and read by
        /// btnRun_Click, which WebForms runs after Load, so the report uses the changed values.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;

        protected override void OnPreInit(EventArgs e)
        {
            this.currentUser = UserSession.Current.LoginUser;
            if (this.currentUser == null)
            {
                // Sends visitors with no session user to the login page, passing the current path
                // and query so they can come back here afterwards.
                this.Response.Redirect(string.Format("~/Login.aspx?redirect={0}", this.Request.Url.PathAndQuery));
                return;
            }
            // Only these two user types may see the report; any other logged-in user goes back to
            // the admin home page.
            if ((this.currentUser.UserType != "System Administrator") && (this.currentUser.UserType != "Faculty Administrator"))
            {
                this.Response.Redirect("~/Admin/Home.aspx");
                return;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Reads the raw posted value instead of the control's selection, because OnLoad clears
            // and refills the lists. A posted choice wins over a query string id, so a link can
            // preselect a department and the user can still change it.
            this.selectedDepartmentId = this.Request.Form[ddlDepartment.UniqueID].ToNullableInt();
            if (!this.selectedDepartmentId.HasValue)
                this.selectedDepartmentId = this.Request.QueryString["departmentId"].ToNullableInt();
            // Division and subdivision ids use the same order: posted form value first, then the
            // query string.
            this.selectedDivisionId = FormValue.ToNullableInt(this.Request.Form, ddlDivision.UniqueID);
            if (!this.selectedDivisionId.HasValue)
                this.selectedDivisionId = FormValue.ToNullableInt(this.Request.QueryString, "divisionId");
            this.selectedSubdivisionId = FormValue.ToNullableInt(this.Request.Form, ddlSubdivision.UniqueID);
            if (!this.selectedSubdivisionId.HasValue)
                this.selectedSubdivisionId = FormValue.ToNullableInt(this.Request.QueryString, "subdivisionId");
        }

        protected override void OnLoad(EventArgs e)
        {
            // Keeps the full department list for lookups, while only active departments are
            // offered in the list.
            DepartmentRepository departmentRepo = new DepartmentRepository();
            List<Department> departments = departmentRepo.GetAll();

            AdministratorAssignmentRepository adminAssignmentRepo = new AdministratorAssignmentRepository();
            List<AdministratorAssignment> adminAssignments = adminAssignmentRepo.GetForUser(this.currentUser.Id);

            this.PopulateDepartmentList(
                departments.Where(x => x.Active).ToList(),
                adminAssignments
            );

            // The lists cascade, so order matters: PopulateDepartmentList may change
            // selectedDepartmentId, and that value chooses which divisions are listed. The
            // division step then sets up the subdivision step in the same way.
            if (this.selectedDepartmentId.HasValue)
            {
                Department department = departments.FirstOrDefault(x => (x.Id == this.selectedDepartmentId.Value));
                this.PopulateDivisionList(
                    department.Divisions.Where(x => x.Active).ToList(),
                    adminAssignments
                );

                if (this.selectedDivisionId.HasValue)
                {
                    Division division = department.Divisions.FirstOrDefault(x => (x.Id == this.selectedDivisionId.Value));
                    this.PopulateSubdivisionList(
                        division.Subdivisions.Where(x => x.Active).ToList(),
                        adminAssignments
                    );
                }
                else
                    this.ddlSubdivision.Items.Clear();
            }
            else
            {
                // With no department chosen, both lower lists are emptied so they show no choices
                // from another department.
                this.ddlDivision.Items.Clear();
                this.ddlSubdivision.Items.Clear();
            }
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Only the exact value "Yes" turns on exclusion; any other value leaves it off.
            bool excludeSecondary = (this.ddlExcludeSecondary.SelectedValue == "Yes");
            string reviewType = this.ddlReviewType.SelectedValue;

            DepartmentRepository departmentRepo = new DepartmentRepository();
            List<Department> departments = departmentRepo.GetAll();

            IAdministrationPlugin administrationPlugin = PluginLoader.GetAdministrationPlugin();
            // The plugin gets the user and the department and division scope. Narrowing to one
            // subdivision happens below, when only that subdivision's rows are written.
            List<UserCountReportItem> userCounts = administrationPlugin.GetUserCountReportItems(
                this.currentUser,
                this.selectedDepartmentId,
                this.selectedDivisionId,
                null,
                excludeSecondary,
                reviewType
            );

            // The deepest chosen level becomes the root of the tree at level 1. For example, with
            // a division chosen and no subdivision, the division heading is level1, its role rows
            // level2, user names level3, and each active subdivision heading level2.
            if (this.selectedSubdivisionId.HasValue)
            {
                Department department = departments.FirstOrDefault(x => x.Id == this.selectedDepartmentId);
                Division division = department.Divisions.FirstOrDefault(x => x.Id == this.selectedDivisionId);
                Subdivision subdivision = division.Subdivisions.FirstOrDefault(x => x.Id == this.selectedSubdivisionId);
                this.SubdivisionRows(userCounts, subdivision, 1);
            }
            else if (this.selectedDivisionId.HasValue)
            {
                Department department = departments.FirstOrDefault(x => x.Id == this.selectedDepartmentId);
                Division division = department.Divisions.FirstOrDefault(x => x.Id == this.selectedDivisionId);
                this.DivisionRows(userCounts, division, 1);
            }
            else if (this.selectedDepartmentId.HasValue)
            {
                Department department = departments.FirstOrDefault(x => x.Id == this.selectedDepartmentId);
                this.DepartmentRows(userCounts, department, 1);
            }
            else
            {
                // With no department chosen, each department returned by GetAll gets its own
                // level-1 section.
                foreach (Department department in departments)
                    this.DepartmentRows(userCounts, department, 1);
            }
        }

        /// <summary>
        /// Writes a department heading, its chair row, optional chair names, and then a section for
        /// each active division one level deeper.
        /// </summary>
        private void DepartmentRows(List<UserCountReportItem> userCounts, Department department, int level)
        {
            // Chairs are counted only on items with no division. The heading instead counts every
            // item in the department. For example, 1 chair plus 4 faculty in its divisions gives a
            // heading of 5 and a chair row of 1.
            List<UserCountReportItem> departmentChairs = userCounts
                .Where(x =>
                    (x.DepartmentId == department.Id) &&
                    !x.DivisionId.HasValue &&
                    (x.UserType == "Department Chair")
                ).ToList();
            int departmentCount = userCounts
                .Count(x => (x.DepartmentId == department.Id));
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + level.ToString() + " sectionHeading", department.Name, departmentCount));
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 1).ToString(), "Department Chair", departmentChairs.Count));
            // Name rows appear only when Show Users is "Yes", each under its role row with a count
            // of 1.
            if (this.ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (UserCountReportItem userCount in departmentChairs)
                    this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 2).ToString(), userCount.UserDisplayName, 1));
            }

            foreach (Division division in department.Divisions.Where(x => x.Active))
                this.DivisionRows(userCounts, division, level + 1);
        }

        /// <summary>
        /// The division heading counts every item in the division, including users in its
        /// subdivisions. The chief and faculty rows count only items with no subdivision, so those
        /// users are not counted twice in the nested subdivision sections.
        /// </summary>
        private void DivisionRows(List<UserCountReportItem> userCounts, Division division, int level)
        {
            // An item with a null DivisionId never equals division.Id, because nullable comparison
            // is false for null, so department-level items are skipped here.
            List<UserCountReportItem> divisionChiefs = userCounts
                .Where(x =>
                    (x.DivisionId == division.Id) &&
                    !x.SubdivisionId.HasValue &&
                    (x.UserType == "Division Chief")
                ).ToList();
            List<UserCountReportItem> divisionFaculty = userCounts
                .Where(x =>
                    (x.DivisionId == division.Id) &&
                    !x.SubdivisionId.HasValue &&
                    (x.UserType == "Faculty")
                ).ToList();
            int divisionCount = userCounts
                .Count(x => (x.DivisionId == division.Id));
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + level.ToString() + " sectionHeading", division.Name, divisionCount));
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 1).ToString(), "Division Chief", divisionChiefs.Count));
            if (this.ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (UserCountReportItem userCount in divisionChiefs)
                    this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 2).ToString(), userCount.UserDisplayName, 1));
            }
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 1).ToString(), "Faculty", divisionFaculty.Count));
            if (this.ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (UserCountReportItem userCount in divisionFaculty)
                    this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 2).ToString(), userCount.UserDisplayName, 1));
            }

            foreach (Subdivision subdivision in division.Subdivisions.Where(x => x.Active))
                this.SubdivisionRows(userCounts, subdivision, level + 1);
        }

        /// <summary>
        /// Subdivisions are the leaf level, so nothing recurses from here. The heading counts every
        /// item in the subdivision, whatever its type, while the two role rows count only chiefs
        /// and faculty.
        /// </summary>
        private void SubdivisionRows(List<UserCountReportItem> userCounts, Subdivision subdivision, int level)
        {
            List<UserCountReportItem> subdivisionChiefs = userCounts
                .Where(x => x.SubdivisionId.HasValue && (x.SubdivisionId == subdivision.Id) && (x.UserType == "Subdivision Chief"))
                .ToList();
            List<UserCountReportItem> subdivisionFaculty = userCounts
                .Where(x => x.SubdivisionId.HasValue && (x.SubdivisionId == subdivision.Id) && (x.UserType == "Faculty"))
                .ToList();
            int subdivisionCount = userCounts
                .Count(x => x.SubdivisionId.HasValue && (x.SubdivisionId == subdivision.Id));
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + level.ToString() + " sectionHeading", subdivision.Name, subdivisionCount));
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 1).ToString(), "Subdivision Chief", subdivisionChiefs.Count));
            if (this.ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (UserCountReportItem userCount in subdivisionChiefs)
                    this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 2).ToString(), userCount.UserDisplayName, 1));
            }
            this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 1).ToString(), "Faculty", subdivisionFaculty.Count));
            if (this.ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (UserCountReportItem userCount in subdivisionFaculty)
                    this.tblUserCounts.Rows.Add(this.GetNewRow("level" + (level + 2).ToString(), userCount.UserDisplayName, 1));
            }
        }

        /// <summary>
        /// Each row has a name cell and a count cell with the "count" class. The row's class, such
        /// as "level2" or "level1 sectionHeading", sets its indent and heading style.
        /// </summary>
        private TableRow GetNewRow(string cssClass, string name, int count)
        {
            TableRow tr = new TableRow();
            tr.CssClass = cssClass;

            TableCell tdName = new TableCell();
            // Names come from report data, so they are HTML-encoded before they are set as cell
            // text.
            tdName.Text = HttpUtility.HtmlEncode(name);
            tr.Cells.Add(tdName);

            TableCell tdCount = new TableCell();
            tdCount.CssClass = "count";
            tdCount.Text = count.ToString();
            tr.Cells.Add(tdCount);

            return tr;
        }

        /// <summary>
        /// System administrators get an "Any" item with an empty value and every active department.
        /// Other users get only departments where they hold at least one assignment, and no "Any".
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            this.ddlDepartment.Items.Clear();

            if (this.currentUser.UserType == "System Administrator")
                this.ddlDepartment.Items.Add(new ListItem("Any", string.Empty));

            foreach (Department department in departments)
            {
                if ((this.currentUser.UserType != "System Administrator") && (assignments.Count(x => x.Department.Id == department.Id) <= 0))
                    continue;
                this.ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
            }

            // The chosen id is kept only if the rebuilt list contains it. Otherwise the field
            // takes the list's current selection, which for a DropDownList with nothing selected
            // is its first item. This way the field follows what the user can really pick.
            if (this.selectedDepartmentId.HasValue && (this.ddlDepartment.Items.FindByValue(this.selectedDepartmentId.ToString()) != null))
                this.ddlDepartment.SelectedValue = this.selectedDepartmentId.Value.ToString();
            else
                this.selectedDepartmentId = this.ddlDepartment.SelectedValue.ToNullableInt();
        }

        /// <summary>
        /// Full access, meaning "Any" plus every active division, comes from being a system
        /// administrator or from an assignment to the chosen department with no division, that is,
        /// a department-wide one. Other users see only divisions named in their own assignments.
        /// </summary>
        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            this.ddlDivision.Items.Clear();

            if ((this.currentUser.UserType == "System Administrator") ||
                (
                    assignments.Count(x =>
                        (x.Department.Id == this.selectedDepartmentId) &&
                        (x.Division == null)
                    ) > 0
                )
            )
            {
                this.ddlDivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (Division division in divisions)
                {
                    this.ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {
                foreach (Division division in divisions)
                {
                    if (assignments.Count(x => (x.Division != null) && (x.Division.Id == division.Id)) > 0)
                    {
                        this.ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }

            if (
                this.selectedDivisionId.HasValue &&
                (this.ddlDivision.Items.FindByValue(this.selectedDivisionId.ToString()) != null)
            )
                this.ddlDivision.SelectedValue = this.selectedDivisionId.Value.ToString();
            else
                this.selectedDivisionId = this.ddlDivision.SelectedValue.ToNullableInt();
        }

        /// <summary>
        /// Access widens at three levels: system administrator, a department-wide assignment, or a
        /// division-wide assignment (division set, subdivision null) for the chosen division. For
        /// example, an assignment to division 7 with no subdivision, with division 7 chosen, lists
        /// every active subdivision.
        /// </summary>
        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            this.ddlSubdivision.Items.Clear();

            if ((this.currentUser.UserType == "System Administrator") ||
                (
                    assignments.Count(x =>
                        (x.Department.Id == this.selectedDepartmentId) &&
                        (x.Division == null)
                    ) > 0
                )
                ||
                (
                    assignments.Count(x =>
                        (x.Division != null) &&
                        (x.Division.Id == this.selectedDivisionId) &&
                        (x.Subdivision == null)
                    ) > 0
                )
            )
            {
                // "Any" is added only when subdivisions exist, so a division without subdivisions
                // leaves the list empty.
                if (subdivisions.Count > 0)
                    this.ddlSubdivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (Subdivision subdivision in subdivisions)
                {
                    this.ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            else
            {
                foreach (Subdivision subdivision in subdivisions)
                {
                    if (assignments.Count(x => (x.Subdivision != null) && (x.Subdivision.Id == subdivision.Id)) > 0)
                    {
                        this.ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }

            // Same correction as the other lists: an id that is not in the rebuilt list is
            // replaced by the list's own selection before the report runs.
            if (
                this.selectedSubdivisionId.HasValue &&
                (this.ddlSubdivision.Items.FindByValue(this.selectedSubdivisionId.ToString()) != null)
            )
                this.ddlSubdivision.SelectedValue = this.selectedSubdivisionId.Value.ToString();
            else
                this.selectedSubdivisionId = this.ddlSubdivision.SelectedValue.ToNullableInt();
        }
    }
}
