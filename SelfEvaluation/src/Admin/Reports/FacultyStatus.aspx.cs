/*
 * Builds an Excel download of faculty review workflow progress, limited to the organisational
 * scope the signed-in administrator may see. OnPreInit admits only a logged-in System or Faculty
 * Administrator. OnInit reads the year and the department, division and subdivision choices from
 * the posted form, or else the query string. OnLoad rebuilds the three cascading drop-downs from
 * the repositories and the user's administrator assignments, and each Populate helper writes its
 * final choice back into the shared selected fields. btnRun_Click then asks the administration
 * plugin for items, filters them by status and streams a workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using ClosedXML.Excel;

namespace SelfEvaluation.Admin.Reports
{
    public partial class FacultyStatus: System.Web.UI.Page
    {
        #region Fields

        /// <summary>
        /// Set in OnPreInit and used by every later step for permission checks and plugin calls.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Each id is first read from the request in OnInit, then may be replaced by its Populate
        /// helper in OnLoad with whatever the list actually shows.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;
        /// <summary>
        /// Read only from the posted form, so it stays null on the first request while the year
        /// list is being filled.
        /// </summary>
        private int? selectedYear = null;

        #endregion

        #region Control Events

        protected override void OnPreInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;

            if (currentUser == null)
            {
                // Response.Redirect with one argument ends the current response, so the checks
                // below run only for a signed-in user.
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            // Every other user type is sent back to the admin home page.
            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }
        protected override void OnInit(EventArgs e)
        {
            // On postback the year list is not rebuilt and only its posted value is read; on the
            // first request the list is filled and its default item preselected.
            if (this.Page.IsPostBack)
            {
                selectedYear = FormValue.ToNullableInt(Request.Form, ddlYear.UniqueID);
            }
            else
            {
                PopulateYearList();
            }

            // look for values posted via the form, if none, look for values on the query string
            selectedDepartmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();
            // The query string fallback lets a request such as ?departmentId=5 preselect a
            // department when nothing was posted.
            if (!selectedDepartmentId.HasValue)
            {
                selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();
            }

            // Division and subdivision use the same form-then-query-string order, through the
            // FormValue helper.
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
        /// <summary>
        /// Load runs before control event handlers, so on the Run postback the lists are rebuilt
        /// and the selected ids checked before btnRun_Click reads them.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            DepartmentRepository repo = new DepartmentRepository();
            var departments = repo.GetAll();

            var assignmentRepo = new AdministratorAssignmentRepository();
            var assignments = assignmentRepo.GetForUser(currentUser.Id);

            // Departments go first because this call may replace selectedDepartmentId, which
            // decides whether a division list is built at all.
            PopulateDepartmentList(departments, assignments);

            if (selectedDepartmentId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId.Value);
                PopulateDivisionList(department.Divisions.ToList(), assignments);

                if (selectedDivisionId.HasValue)
                {
                    var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId.Value);
                    PopulateSubdivisionList(division.Subdivisions.ToList(), assignments);
                }
                else
                {
                    // With no division chosen the subdivision list holds no items.
                    ddlSubdivision.Items.Clear();
                }
            }
            else
            {
                // With no department chosen both child lists are emptied.
                ddlDivision.Items.Clear();
                ddlSubdivision.Items.Clear();
            }
        }
        /// <summary>
        /// Uses the ids as settled during OnLoad, plus the review type, status and year drop-downs.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            var data = plugin.GetWorkflowProgressReportItems(currentUser, selectedDepartmentId, selectedDivisionId, selectedSubdivisionId, ddlReviewType.SelectedValue, false, selectedYear.Value);
            var selectedStatus = ddlStatus.SelectedValue;
            // The value "All" keeps every item; any other status keeps only items whose Position
            // equals it.
            var filtered = data.Where(r => selectedStatus == "All" || r.Position == selectedStatus).ToList();

            // Row 1 holds the headers for columns A to J and data rows start at row 2.
            var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("Responses");
            ws.Cell("A1").Value = "Department";
            ws.Cell("B1").Value = "Division";
            ws.Cell("C1").Value = "Subdivision";
            ws.Cell("D1").Value = "Review Type";
            ws.Cell("E1").Value = "Name";
            ws.Cell("F1").Value = "Login";
            ws.Cell("G1").Value = "Email";
            ws.Cell("H1").Value = "Delegate";
            ws.Cell("I1").Value = "Status";
            ws.Cell("J1").Value = "Level";

            var rowCounter = 2;
            foreach (var item in filtered)
            {
                ws.Cell("A" + rowCounter).Value = item.DepartmentName;
                ws.Cell("B" + rowCounter).Value = item.DivisionName;
                ws.Cell("C" + rowCounter).Value = item.SubdivisionName;
                ws.Cell("D" + rowCounter).Value = item.ReviewType;
                ws.Cell("E" + rowCounter).Value = item.UserDisplayName;
                ws.Cell("F" + rowCounter).Value = item.UserLogin;
                ws.Cell("G" + rowCounter).Value = item.UserEmail;
                // The Delegate column shows the primary delegate for Primary responses and the
                // secondary delegate for any other ResponseType.
                if (item.ResponseType == "Primary")
                {
                    ws.Cell("H" + rowCounter).Value = item.PrimaryDelegateDisplayName;
                }
                else
                {
                    ws.Cell("H" + rowCounter).Value = item.SecondaryDelegateDisplayName;
                }
                ws.Cell("I" + rowCounter).Value = item.Position;
                // Level joins step user type and name, so type "Chair" and name "A" give "Chair -
                // A".
                ws.Cell("J" + rowCounter).Value = String.Format("{0} - {1}", item.StepUserType, item.StepUserDisplayName);
                rowCounter = rowCounter + 1;
            }

            ws.Row(1).Style.Font.Bold = true;
            ws.Row(1).Style.Fill.BackgroundColor = XLColor.LightGray;
            ws.SheetView.FreezeRows(1);

            ws.Columns("A", "I").AdjustToContents();

            // prepare the response
            Response.Clear();
            // With buffering, headers are held until Flush, which lets Content-Length be added
            // after the body is written.
            Response.Buffer = true;
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AddHeader("Content-Disposition", "attachment; filename=Faculty-Status-Report.xlsx");

            using (MemoryStream ms = new MemoryStream())
            {
                // The workbook is saved to memory first so its length is known for the
                // Content-Length header.
                wb.SaveAs(ms);
                ms.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", ms.Length.ToString());
                ms.Close();
            }
            Response.Flush();
            // Ending the response stops page processing so no page markup is appended to the file.
            Response.End();
        }

        #endregion


        #region Data Helpers

        /// <summary>
        /// Each plugin item becomes a list entry with its Text and Value, and the one flagged
        /// IsDefault is preselected.
        /// </summary>
        private void PopulateYearList()
        {
            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            var data = plugin.GetReportYearFilterValues(currentUser);

            foreach (var item in data)
            {
                System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem(item.Text, item.Value.ToString());
                li.Selected = item.IsDefault;
                ddlYear.Items.Add(li);
            }
        }
        /// <summary>
        /// System Administrators get an "Any" entry with an empty value and every department; other
        /// users get only departments named in at least one of their assignments, and no "Any".
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            ddlDepartment.Items.Clear();

            if (currentUser.UserType == "System Administrator")
            {
                ddlDepartment.Items.Add(new System.Web.UI.WebControls.ListItem("Any", string.Empty));
            }

            foreach (Department department in departments)
            {
                if ((currentUser.UserType == "System Administrator") ||
                (assignments.Count(x => x.Department.Id == department.Id) > 0))
                {
                    ddlDepartment.Items.Add(new System.Web.UI.WebControls.ListItem(department.Name, department.Id.ToString()));
                }
            }

            // A requested id missing from the list is replaced by the list's own selection, which
            // is its first item when nothing is selected, so "Any" for a System Administrator.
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
        /// The full list with "Any" appears for a System Administrator or a user with a
        /// department-wide assignment (no division) on the selected department; anyone else sees
        /// only divisions named in their assignments.
        /// </summary>
        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            ddlDivision.Items.Clear();

            if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == selectedDepartmentId && selectedDepartmentId.HasValue && x.Division == null) > 0)
            {
                ddlDivision.Items.Add(new System.Web.UI.WebControls.ListItem("Any", string.Empty));

                foreach (Division division in divisions)
                {
                    ddlDivision.Items.Add(new System.Web.UI.WebControls.ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {
                foreach (var division in divisions)
                {
                    if (assignments.Count(x => x.Division != null && x.Division.Id == division.Id) > 0)
                    {
                        ddlDivision.Items.Add(new System.Web.UI.WebControls.ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }

            // Same fallback as departments: an id not offered in the list gives way to the list's
            // current selection.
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
        /// The full subdivision list is shown for a System Administrator, a department-wide
        /// assignment on the selected department, or a division-wide assignment (no subdivision) on
        /// the selected division.
        /// </summary>
        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            ddlSubdivision.Items.Clear();

            if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == selectedDepartmentId && selectedDepartmentId.HasValue && x.Division == null) > 0 || assignments.Count(x => x.Division != null && x.Division.Id == selectedDivisionId && selectedDivisionId.HasValue && x.Subdivision == null) > 0)
            {
                // "Any" is added only when the division has at least one subdivision, so an empty
                // division leaves the list empty.
                if (subdivisions.Count > 0)
                    ddlSubdivision.Items.Add(new System.Web.UI.WebControls.ListItem("Any", string.Empty));

                foreach (Subdivision subdivision in subdivisions)
                {
                    ddlSubdivision.Items.Add(new System.Web.UI.WebControls.ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            else
            {
                foreach (var subdivision in subdivisions)
                {
                    // Without wider rights, only subdivisions named in an assignment are listed.
                    if (assignments.Count(x => x.Subdivision != null && x.Subdivision.Id == subdivision.Id) > 0)
                    {
                        ddlSubdivision.Items.Add(new System.Web.UI.WebControls.ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }

            // Same fallback again: an id not in the list is replaced by the list's selection.
            if (selectedSubdivisionId.HasValue && ddlSubdivision.Items.FindByValue(selectedSubdivisionId.ToString()) != null)
            {
                ddlSubdivision.SelectedValue = selectedSubdivisionId.Value.ToString();
            }
            else
            {
                selectedSubdivisionId = ddlSubdivision.SelectedValue.ToNullableInt();
            }
        }

        #endregion
    }
}
