/*
 * Builds an administrator report page that groups answer records from the administration plugin by
 * department, division and subdivision into an HTML table. OnPreInit restricts access by login and
 * user type. OnInit captures the year and the three organisational selections from posted form
 * fields or the query string. OnLoad rebuilds the cascading department, division and subdivision
 * drop-downs from the user's administrator assignments, correcting those selections as it goes.
 * When Run is clicked, btnRun_Click fetches report items once and passes the shared list down
 * through DepartmentRows, DivisionRows and SubdivisionRows, which append heading, count and
 * optional per-user rows whose CSS classes carry a level number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Admin.Reports
{
    public class OppeGrouped : System.Web.UI.Page
    {
        protected HyperLink hlReturnLink;
        protected DropDownList ddlShowUsers;
        protected DropDownList ddlExcludeSecondary;
        protected DropDownList ddlYear;
        protected DropDownList ddlDepartment;
        protected DropDownList ddlDivision;
        protected DropDownList ddlSubdivision;
        protected Button btnRun;
        protected Table tblResponseCounts;

        /// <summary>
        /// Logged-in user, set in OnPreInit and used by every later step for the user type checks
        /// and as the key for assignments and plugin calls.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Selected IDs link the page phases: OnInit captures them, the Populate*List methods
        /// adjust them to match the rebuilt drop-downs, and OnLoad nulls a child ID when its parent
        /// has no value. A null means no specific choice, and btnRun_Click picks its grouping from
        /// whichever of them hold values.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;
        private int? selectedYear = null;

        protected override void OnPreInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                // Response.Redirect with only a URL ends the request, so an anonymous visitor
                // never reaches the user-type check below. The current path and query are passed
                // so login can return here.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            // Only these two user types may view the report; any other type is sent to the admin
            // home page.
            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // On a postback the year comes straight from the posted form field. On the first
            // request the year list is filled instead, and its default item supplies the visible
            // selection.
            if (this.Page.IsPostBack)
            {
                selectedYear = FormValue.ToNullableInt(Request.Form, ddlYear.UniqueID);
            }
            else
            {
                PopulateYearList();
            }

            // Raw form values are read here because OnLoad clears and refills the drop-downs,
            // which would drop the user's choice. Each ID falls back to the query string, so a
            // link can preselect a department, division or subdivision.
            selectedDepartmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();

            if (!selectedDepartmentId.HasValue)
            {
                selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();
            }      

            selectedDivisionId = FormValue.ToNullableInt(Request.Form, ddlDivision.UniqueID);

            if (!selectedDivisionId.HasValue)
            {
                selectedDivisionId = FormValue.ToNullableInt(Request.QueryString, "divisionId");
            }

            selectedSubdivisionId = FormValue.ToNullableInt(Request.Form, ddlSubdivision.UniqueID);

            if (!selectedSubdivisionId.HasValue)
            {
                selectedSubdivisionId = FormValue.ToNullableInt(Request.QueryString, "subdivisionId");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            var departmentRepository = new DepartmentRepository();
            var departments = departmentRepository.GetAll();
            var assignmentRepository = new AdministratorAssignmentRepository();
            var assignments = assignmentRepository.GetForUser(currentUser.Id);

            // Only active departments are offered. This call must come before the HasValue test,
            // because it may replace selectedDepartmentId with the drop-down's default item. For
            // example, a Faculty Administrator assigned to departments 4 and 9 with nothing
            // selected ends up with 4.
            PopulateDepartmentList(departments.Where(x => x.Active).ToList(), assignments);

            if (selectedDepartmentId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId.Value);

                // Each level is filled only when its parent has a value. A child choice left over
                // from a different parent is rejected by the FindByValue check inside the Populate
                // methods.
                PopulateDivisionList(department.Divisions.Where(x => x.Active).ToList(), assignments);

                if (selectedDivisionId.HasValue)
                {                    
                    var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId.Value);

                    PopulateSubdivisionList(division.Subdivisions.Where(x => x.Active).ToList(), assignments);                    
                }
                else
                {
                    // Without a division there is no subdivision list. Clearing the ID keeps
                    // btnRun_Click from taking its subdivision branch.
                    ddlSubdivision.Items.Clear();
                    selectedSubdivisionId = null;
                }
            }
            else
            {
                // With no department, both lower lists are emptied and their IDs cleared, so the
                // report falls through to the department or all-departments branch.
                ddlDivision.Items.Clear();
                ddlSubdivision.Items.Clear();
                selectedDivisionId = null;
                selectedSubdivisionId = null;
            }
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Only the exact value Yes turns exclusion on; any other selection passes false.
            var excludeSecondary = ddlExcludeSecondary.SelectedValue == "Yes";

            var departmentRepository = new DepartmentRepository();
            var departments = departmentRepository.GetAll();

            var plugin = PluginLoader.GetAdministrationPlugin();

            // The plugin is queried once with department and division but no subdivision.
            // Narrowing to a subdivision happens below by choosing SubdivisionRows, which filters
            // the returned items itself. The year is read with .Value, so this call depends on the
            // year posted back from ddlYear.
            var userCounts = plugin.GetOppeGroupedReportItems(currentUser, selectedDepartmentId, selectedDivisionId, null, excludeSecondary, selectedYear.Value);

            // Branches go from most to least specific, so the deepest selected level becomes the
            // top of the report at level 1. With nothing selected, every department returned by
            // the repository gets its own block.
            if (selectedSubdivisionId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId);
                var subdivision = division.Subdivisions.FirstOrDefault(x => x.Id == selectedSubdivisionId);
               
                SubdivisionRows(userCounts, subdivision, 1);
            }
            else if (selectedDivisionId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId);

                DivisionRows(userCounts, division, 1);
            }
            else if (selectedDepartmentId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);

                DepartmentRows(userCounts, department, 1);
            }
            else
            {
                foreach (var department in departments)
                {
                    DepartmentRows(userCounts, department, 1);
                }
            }
        }

        /// <summary>
        /// Writes a heading row for the department, then one block per active division one level
        /// deeper. The department itself gets no answer-count rows, so all counts appear under its
        /// divisions and subdivisions.
        /// </summary>
        private void DepartmentRows(List<OppeGroupedReportItem> userCounts, Department department, int level)
        {
            var departmentUserCounts = userCounts.Where(x => ((x.DepartmentId == department.Id) && (!x.DivisionId.HasValue)) && x.UserType == "Department Chair").ToList();
            var departmentCount = userCounts.Count(x => x.DepartmentId == department.Id);

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0} sectionHeading", level), department.Name, null));

            foreach (var division in department.Divisions.Where(x => x.Active))
            {
                DivisionRows(userCounts, division, level + 1);
            }
        }

        /// <summary>
        /// Writes the division heading, then six answer categories. Each category is a count row at
        /// level + 1, followed by one row per matching item at level + 2 when Show Users is Yes. It
        /// then recurses into active subdivisions. Started at level 2 from DepartmentRows, the
        /// classes are level2 sectionHeading, level3 and level4.
        /// </summary>
        private void DivisionRows(List<OppeGroupedReportItem> userCounts, Division division, int level)
        {
            var divisionCount = userCounts.Count(x => x.DivisionId == division.Id);

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0} sectionHeading", level), division.Name, null));

            // Items that carry a SubdivisionId are excluded here, so each one is counted only
            // once, under its subdivision block below.
            var hadEncounterUsers = userCounts.Where(x => ((x.DivisionId == division.Id) && (!x.SubdivisionId.HasValue)) && x.SelectedAnswer == "Clinical Credentials Yes").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Has Clinical Credentials: Yes", hadEncounterUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in hadEncounterUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var notHadEncounterUsers = userCounts.Where(x => ((x.DivisionId == division.Id) && (!x.SubdivisionId.HasValue)) && x.SelectedAnswer == "Clinical Credentials No").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Has Clinical Credentials: No", notHadEncounterUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in notHadEncounterUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var reviewedUsers = userCounts.Where(x => ((x.DivisionId == division.Id) && (!x.SubdivisionId.HasValue)) && x.SelectedAnswer == "Quality Assessed Yes").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Clinical Quality Assessed: Yes", reviewedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in reviewedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var notReviewedUsers = userCounts.Where(x => ((x.DivisionId == division.Id) && (!x.SubdivisionId.HasValue)) && x.SelectedAnswer == "Quality Assessed No").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Clinical Quality Assessed: No", notReviewedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in notReviewedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var discussedUsers = userCounts.Where(x => ((x.DivisionId == division.Id) && (!x.SubdivisionId.HasValue)) && x.SelectedAnswer == "Issues Discussed Yes").ToList();

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Quality Issues Discussed", discussedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in discussedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var notDiscussedUsers = userCounts.Where(x => ((x.DivisionId == division.Id) && (!x.SubdivisionId.HasValue)) && x.SelectedAnswer == "Issues Discussed No").ToList();

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "No Quality of Care Issues Discovered", notDiscussedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in notDiscussedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            // Subdivision headings sit at level + 1, the same number as the division's answer
            // rows, with sectionHeading added. Their own answers then fall at level + 2 and users
            // at level + 3.
            foreach (var subdivision in division.Subdivisions.Where(x => x.Active))
            {
                SubdivisionRows(userCounts, subdivision, level + 1);
            }
        }

        /// <summary>
        /// Uses the same six categories as DivisionRows, matched by SubdivisionId alone and with no
        /// further nesting. A count is the number of items with that exact SelectedAnswer text, so
        /// an item whose answer matches none of the six strings appears in no row.
        /// </summary>
        private void SubdivisionRows(List<OppeGroupedReportItem> userCounts, Subdivision subdivision, int level)
        {
            var subdivisionCount = userCounts.Count(x => x.SubdivisionId == subdivision.Id);

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0} sectionHeading", level), subdivision.Name, null));

            var hadEncounterUsers = userCounts.Where(x => ((x.SubdivisionId == subdivision.Id) && x.SelectedAnswer == "Clinical Credentials Yes")).ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Has Clinical Credentials: Yes", hadEncounterUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in hadEncounterUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var notHadEncounterUsers = userCounts.Where(x => ((x.SubdivisionId == subdivision.Id)) && x.SelectedAnswer == "Clinical Credentials No").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Has Clinical Credentials: No", notHadEncounterUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in notHadEncounterUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var reviewedUsers = userCounts.Where(x => ((x.SubdivisionId == subdivision.Id)) && x.SelectedAnswer == "Quality Assessed Yes").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Clinical Quality Assessed: Yes", reviewedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in reviewedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var notReviewedUsers = userCounts.Where(x => ((x.SubdivisionId == subdivision.Id)) && x.SelectedAnswer == "Quality Assessed No").ToList();
            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Clinical Quality Assessed: No", notReviewedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in notReviewedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var discussedUsers = userCounts.Where(x => ((x.SubdivisionId == subdivision.Id)) && x.SelectedAnswer == "Issues Discussed Yes").ToList();

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "Quality Issues Discussed", discussedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in discussedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }

            var notDiscussedUsers = userCounts.Where(x => ((x.SubdivisionId == subdivision.Id)) && x.SelectedAnswer == "Issues Discussed No").ToList();

            tblResponseCounts.Rows.Add(GetNewRow(string.Format("level{0}", level + 1), "No Quality of Care Issues Discovered", notDiscussedUsers.Count));

            if (ddlShowUsers.SelectedValue == "Yes")
            {
                foreach (var item in notDiscussedUsers)
                {
                    tblResponseCounts.Rows.Add(GetNewUserRow(string.Format("level{0}", level + 2), item, 1));
                }
            }
        }

        /// <summary>
        /// Builds a two-cell row of name and count. A null count, as passed for headings, renders
        /// an empty count cell, because a nullable int without a value converts to an empty string.
        /// </summary>
        private System.Web.UI.WebControls.TableRow GetNewRow(string cssClass, string name, int? count)
        {
            var row = new TableRow();
            row.CssClass = cssClass;

            var nameCell = new TableCell();
            nameCell.Text = name;
            row.Cells.Add(nameCell);

            var countCell = new TableCell();
            countCell.CssClass = "count";
            countCell.Text = count.ToString();
            row.Cells.Add(countCell);

            return row;
        }

        /// <summary>
        /// Builds a per-user row. The display name is HTML-encoded and, when a meeting date exists,
        /// followed by that date in parentheses as two-digit month, two-digit day and four-digit
        /// year. The second cell shows the count argument, which every caller passes as 1.
        /// </summary>
        private TableRow GetNewUserRow(string cssClass, OppeGroupedReportItem item, int count)
        {
            var row = new TableRow();
            row.CssClass = cssClass;

            var nameCell = new TableCell();

            if (item.MeetingDate.HasValue)
                nameCell.Text = Server.HtmlEncode(item.UserDisplayName) + " (" + item.MeetingDate.Value.ToString("MM/dd/yyyy") + ")";
            else
                nameCell.Text = Server.HtmlEncode(item.UserDisplayName);

            row.Cells.Add(nameCell);

            var loginIdCell = new TableCell();
            loginIdCell.CssClass = "count";
            loginIdCell.Text = count.ToString();
            row.Cells.Add(loginIdCell);

            return row;
        }

        /// <summary>
        /// Fills the year drop-down from the plugin's values for this user and marks the item
        /// flagged IsDefault as selected. This runs only on the first request; on postbacks OnInit
        /// reads the posted year instead.
        /// </summary>
        private void PopulateYearList()
        {
            var plugin = PluginLoader.GetAdministrationPlugin();
            var items = plugin.GetReportYearFilterValues(currentUser);

            foreach (var item in items)
            {
                var listItem = new ListItem(item.Text, item.Value.ToString());
                listItem.Selected = item.IsDefault;

                ddlYear.Items.Add(listItem);
            }
        }

        /// <summary>
        /// System Administrators get an Any item with an empty value plus every active department.
        /// Other users see only the departments that appear in at least one of their assignments.
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            ddlDepartment.Items.Clear();

            if (currentUser.UserType == "System Administrator")
            {
                ddlDepartment.Items.Add(new ListItem("Any", string.Empty));
            }

            foreach (var department in departments)
            {
                if ((currentUser.UserType == "System Administrator") ||
                    (assignments.Count(x => x.Department.Id == department.Id) > 0))
                {
                    ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
                }
            }

            // Keeps the captured ID if the rebuilt list contains it. Otherwise it adopts whatever
            // the list now selects, which after Clear is its first item; for a System
            // Administrator that is the empty Any value.
            if (selectedDepartmentId.HasValue && ddlDepartment.Items.FindByValue(selectedDepartmentId.ToString()) != null)
            {
                ddlDepartment.SelectedValue = selectedDepartmentId.Value.ToString();
            }
            else
            {
                selectedDepartmentId = ddlDepartment.SelectedValue.ToNullableInt();
            }
        }

        /// <summary>
        /// Full division access, with an Any item, comes from being a System Administrator or from
        /// holding an assignment for the selected department with no division. Otherwise only
        /// divisions named in an assignment are listed, without Any. For example, an assignment to
        /// division 12 alone yields a one-item list, so 12 becomes the selection.
        /// </summary>
        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            ddlDivision.Items.Clear();

            if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == selectedDepartmentId && x.Division == null) > 0)
            {
                ddlDivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (var division in divisions)
                {
                    ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {
                foreach (var division in divisions)
                {
                    if (assignments.Count(x => x.Division != null && x.Division.Id == division.Id) > 0)
                    {
                        ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }

            // A division ID left over from another department fails this lookup and is replaced by
            // the list's current selection.
            if (selectedDivisionId.HasValue && ddlDivision.Items.FindByValue(selectedDivisionId.ToString()) != null)
            {
                ddlDivision.SelectedValue = selectedDivisionId.Value.ToString();
            }
            else
            {
                selectedDivisionId = ddlDivision.SelectedValue.ToNullableInt();
            }           
        }

        /// <summary>
        /// Full subdivision access comes from being a System Administrator, from a department-wide
        /// assignment, or from an assignment to the selected division with no subdivision. In that
        /// case Any is added only when at least one subdivision exists. Otherwise only subdivisions
        /// named in assignments are listed.
        /// </summary>
        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            ddlSubdivision.Items.Clear();

            if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == selectedDepartmentId && x.Division == null) > 0 || assignments.Count(x => x.Division != null && x.Division.Id == selectedDivisionId && x.Subdivision == null) > 0)
            {
                if (subdivisions.Count > 0)
                    ddlSubdivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (var subdivision in subdivisions)
                {
                    ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            else
            {
                foreach (var subdivision in subdivisions)
                {
                    if (assignments.Count(x => x.Subdivision != null && x.Subdivision.Id == subdivision.Id) > 0)
                    {
                        ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }

            // When the captured ID is absent, the selection falls back to the drop-down's
            // SelectedValue, which is empty when no items were added.
            if (selectedSubdivisionId.HasValue && ddlSubdivision.Items.FindByValue(selectedSubdivisionId.ToString()) != null)
            {
                ddlSubdivision.SelectedValue = selectedSubdivisionId.Value.ToString();
            }
            else
            {
                selectedSubdivisionId = ddlSubdivision.SelectedValue.ToNullableInt();
            }
        }
    }
}
