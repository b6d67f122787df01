/*
 * Renders a report that groups workflow progress items by department, division and subdivision and
 * then by workflow step, and lets an administrator export chosen responses as an Excel sheet or as
 * a zip of their CV files. OnPreInit admits only the two administrator user types. OnInit reads
 * the raw posted or query-string filter ids. OnLoad rebuilds the cascading dropdowns, limited by
 * the user's administrator assignments, and corrects those ids. OnPreRender then builds the table
 * from the final selections. The export handlers run between Load and PreRender, re-query the
 * report and end the response with a file download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using AutoMapper;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using ClosedXML.Excel;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SelfEvaluation.Admin.Reports
{
    public class WorkflowProgress : Page
    {
        protected HyperLink hlReturnLink;
        protected DropDownList ddlShowMeetingDate;
        protected DropDownList ddlExcludeSecondary;
        protected DropDownList ddlReviewType;
        protected DropDownList ddlYear;
        protected DropDownList ddlDepartment;
        protected DropDownList ddlDivision;
        protected DropDownList ddlSubdivision;
        protected DropDownList ddlExportScope;
        protected DropDownList ddlExportDestination;
        protected HiddenField hfExportIds;
        protected Button btnExportExcel;
        protected Button btnExportCVs;
        protected Table tblResponseCounts;
        /// <summary>
        /// Set in OnPreInit and read by every later stage, so the lifecycle order matters: OnInit,
        /// OnLoad and the handlers assume it is already set.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// These four filter values are shared across lifecycle stages. OnInit seeds them from the
        /// form or query string, the Populate*List methods correct them against the allowed items,
        /// and OnPreRender overwrites them from the dropdowns just before RunReport.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;
        private int? selectedYear = null;

        protected override void OnPreInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;

            // Response.Redirect with one argument ends the response, so for an anonymous visitor
            // the user-type check below is not reached.
            if (currentUser == null)
            {
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Only the first request fills the year list. On postbacks the year comes straight
            // from the posted form, because posted values are not yet loaded into controls during
            // Init.
            if (!this.Page.IsPostBack)
            {
                PopulateYearList();
            }
            else
            {
                selectedYear = FormValue.ToNullableInt(Request.Form, ddlYear.UniqueID);
            }

            // Each id is taken from the posted dropdown value first and falls back to a
            // query-string parameter. This lets a link preselect a department, division or
            // subdivision on a fresh request.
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
            // Departments come from GetAll, but only active ones go into the dropdown. The full
            // list is still used to look up the selected department below.
            var departmentRepo = new DepartmentRepository();
            var departments = departmentRepo.GetAll();
            var assignmentRepo = new AdministratorAssignmentRepository();
            var administratorAssignments = assignmentRepo.GetForUser(currentUser.Id);

            PopulateDepartmentList(departments.Where(x => x.Active).ToList(), administratorAssignments);

            // Enforces the cascade: a division list exists only under a chosen department, and a
            // subdivision list only under a chosen division. When a parent has no selection, the
            // child lists are emptied and their ids nulled, so RunReport does not try to narrow to
            // a stale child.
            if (selectedDepartmentId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId.Value);
                PopulateDivisionList(department.Divisions.Where(x => x.Active).ToList(), administratorAssignments);

                if (selectedDivisionId.HasValue)
                {
                    var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId.Value);
                    PopulateSubdivisionList(division.Subdivisions.Where(x => x.Active).ToList(), administratorAssignments);
                }
                else
                {
                    ddlSubdivision.Items.Clear();
                    selectedSubdivisionId = null;
                }
            }
            else
            {
                ddlDivision.Items.Clear();
                ddlSubdivision.Items.Clear();
                selectedDivisionId = null;
                selectedSubdivisionId = null;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs after any button handler and after OnLoad has rebuilt the lists. Reading the
            // selections back here makes the report use exactly what the dropdowns now show,
            // including corrections made by the Populate*List methods.
            selectedYear = ddlYear.SelectedValue.ToNullableInt();
            selectedDepartmentId = ddlDepartment.SelectedValue.ToNullableInt();
            selectedDivisionId = ddlDivision.SelectedValue.ToNullableInt();
            selectedSubdivisionId = ddlSubdivision.SelectedValue.ToNullableInt();

            RunReport();
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            RunReport();
        }

        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            // The report query is run again here rather than reused from the rendered table, so
            // the export reflects the current filters.
            bool excludeSecondary = ddlExcludeSecondary.SelectedValue == "Yes";

            var administrationPlugin = PluginLoader.GetAdministrationPlugin();
            var userCounts = administrationPlugin.GetWorkflowProgressReportItems(currentUser, selectedDepartmentId, selectedDivisionId, null, ddlReviewType.SelectedValue, excludeSecondary, selectedYear.Value);

            // hfExportIds holds a comma-separated list of response ids. Entries that do not parse
            // become null and never match. For example, "12,,40" keeps only rows whose ResponseId
            // is 12 or 40. Because the filter is applied to the query result, ids outside the
            // current report are dropped.
            var selectedIds = hfExportIds.Value.Split(',').Select(x => x.ToNullableInt()).ToList();
            userCounts = userCounts.Where(r => r.ResponseId.HasValue && selectedIds.Contains(r.ResponseId.Value)).ToList();
            
            var excelFile = new XLWorkbook();
            var worksheet = excelFile.Worksheets.Add("Responses");


            worksheet.Cell("A1").Value = "Department";
            worksheet.Cell("B1").Value = "Division";
            worksheet.Cell("C1").Value = "Subdivision";
            worksheet.Cell("D1").Value = "Review Type";
            worksheet.Cell("E1").Value = "Step";
            worksheet.Cell("F1").Value = "Name";
            worksheet.Cell("G1").Value = "Login";
            worksheet.Cell("H1").Value = "Email";
            worksheet.Cell("I1").Value = "Response Type";
            worksheet.Cell("J1").Value = "Delegate";
            worksheet.Cell("K1").Value = "Meeting Date";
            worksheet.Cell("L1").Value = "Level";

            int row = 2;
            foreach (var item in userCounts)
            {
                worksheet.Cell("A" + row).Value = item.DepartmentName;
                worksheet.Cell("B" + row).Value = item.DivisionName;
                worksheet.Cell("C" + row).Value = item.SubdivisionName;
                worksheet.Cell("D" + row).Value = item.ReviewType;
                worksheet.Cell("E" + row).Value = item.Position;
                worksheet.Cell("F" + row).Value =  item.UserDisplayName;
                worksheet.Cell("G" + row).Value = item.UserLogin;
                worksheet.Cell("H" + row).Value = item.UserEmail;
                worksheet.Cell("I" + row).Value = item.ResponseType;
                // A Primary response shows the primary delegate's name. Any other response type
                // shows the secondary delegate's name.
                if(item.ResponseType == "Primary")
                {
                    worksheet.Cell("J" + row).Value = item.PrimaryDelegateDisplayName;
                }
                else
                {
                    worksheet.Cell("J" + row).Value = item.SecondaryDelegateDisplayName;
                }
                
                // The meeting date column is filled only when the page's show-meeting-date option
                // is Yes and the item has a date. Otherwise the cell stays empty.
                if (ddlShowMeetingDate.SelectedValue == "Yes" && item.MeetingDate.HasValue)
                {
                    worksheet.Cell("K" + row).Value = item.MeetingDate.Value.ToString("MM/dd/yyyy");
                    worksheet.Cell("K" + row).Style.NumberFormat.Format = "mm/dd/yyyy";
                }
                // The Level column combines the step user's type and display name, e.g. "Division
                // Chief - Jane Doe" style text built as "{type} - {name}".
                worksheet.Cell("L" + row).Value = string.Format("{0} - {1}", item.StepUserType, item.StepUserDisplayName);
                
                row++;
            }

            // Style row 1
            worksheet.Row(1).Style.Font.Bold = true;
            worksheet.Row(1).Style.Fill.BackgroundColor = XLColor.LightGray;
            worksheet.SheetView.FreezeRows(1);
            worksheet.Columns("A", "K").AdjustToContents();

            // Any buffered page output is discarded first, so the download holds only the workbook
            // bytes and the headers set below.
            Response.Clear();
            Response.Buffer = true;
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AddHeader("Content-Disposition", "attachment; filename=Workflow-Progress-Report.xlsx");

            using (var memoryStream = new MemoryStream())
            {
                // The workbook is saved into memory first so its length is known for the
                // Content-Length header before the bytes are sent.
                excelFile.SaveAs(memoryStream);
                memoryStream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", memoryStream.Length.ToString());
                memoryStream.Close();
            }

            Response.Flush();
            // Response.End stops page processing here, so OnPreRender and normal page rendering
            // never run for an export request.
            Response.End();
        }

        protected void btnExportCVs_Click(object sender, EventArgs e)
        {
            // Unlike the Excel export, unparsable entries are removed up front. The remaining ids
            // are then narrowed to those that the current report query also returns.
            var selectedIds = hfExportIds.Value.Split(',').Select(x => x.ToNullableInt()).Where(x => x.HasValue).ToList();

            bool excludeSecondary = ddlExcludeSecondary.SelectedValue == "Yes";
            var administrationPlugin = PluginLoader.GetAdministrationPlugin();
            var allowedIds = administrationPlugin.GetWorkflowProgressReportItems(currentUser, selectedDepartmentId, selectedDivisionId, null, ddlReviewType.SelectedValue, excludeSecondary, selectedYear.Value)
                .Where(r => r.ResponseId.HasValue).Select(r => r.ResponseId.Value).ToList();
            selectedIds = selectedIds.Where(x => allowedIds.Contains(x.Value)).ToList();

            Response.Clear();
            Response.Buffer = true;
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/zip";
            Response.AddHeader("Content-Disposition", "attachment; filename=Workflow-Progress-Report-CVs.zip");

            using (var memoryStream = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(memoryStream))
                {
                    // SharpZipLib compression levels run from 0 (store) to 9. Level 3 trades some
                    // size for speed.
                    zip.SetLevel(3);
                    // With IsStreamOwner false, disposing the zip stream finishes the archive but
                    // leaves memoryStream open. The stream can then still be copied to the
                    // response after the inner using block ends.
                    zip.IsStreamOwner = false;

                    foreach (var responseId in selectedIds)
                    {
                        var responseRepo = new ResponseRepository();
                        var response = responseRepo.GetById(responseId.Value);

                        // Responses without a CV file add no entry. If none of the selected
                        // responses has one, the download is an empty zip.
                        if (response.CvFile != null)
                        {
                            var entry = new ZipEntry(response.CvFile.Filename);
                            entry.DateTime = DateTime.Now;
                            zip.PutNextEntry(entry);
                            zip.Write(response.CvFile.Data, 0, response.CvFile.Data.Length);
                            zip.CloseEntry();
                        }
                    }
                }

                // Copying happens only after the zip stream is disposed, because the archive's
                // closing directory is written at that point.
                memoryStream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", memoryStream.Length.ToString());
                memoryStream.Close();
            }

            Response.Flush();
            Response.End();
        }

        /// <summary>
        /// Picks the narrowest level that has a selection and starts that subtree at level 1. A
        /// subdivision alone, a division with its subdivisions, or a department with everything
        /// under it. With no department chosen, it walks every department from GetAll. Rows are
        /// appended to tblResponseCounts in the order they are built.
        /// </summary>
        private void RunReport()
        {
            bool excludeSecondary = ddlExcludeSecondary.SelectedValue == "Yes";

            var departmentRepo = new DepartmentRepository();
            var departments = departmentRepo.GetAll();
            var administrationPlugin = PluginLoader.GetAdministrationPlugin();
            // The query takes the department and division ids but not the subdivision. Narrowing
            // to a subdivision happens only through which rows are built below.
            var userCounts = administrationPlugin.GetWorkflowProgressReportItems(currentUser, selectedDepartmentId, selectedDivisionId, null, ddlReviewType.SelectedValue, excludeSecondary, selectedYear.Value);

            if (selectedSubdivisionId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId);
                var subdivision = division.Subdivisions.FirstOrDefault(x => x.Id == selectedSubdivisionId);

                SubdivisionRows(userCounts, division, subdivision, 1);
            }
            else if(selectedDivisionId.HasValue)
            {
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId);
                DivisionRows(userCounts, department, division, 1);
            }
            else if(selectedDepartmentId.HasValue)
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
        /// The heading count covers every item in the department, at any division or subdivision.
        /// The step breakdown is delegated to each active division one level deeper. Items with no
        /// division are counted in this heading but get no step rows of their own.
        /// </summary>
        private void DepartmentRows(List<WorkflowProgressReportItem> userCounts, Department department, int level)
        {
            var departmentUsers = userCounts.Where(x => x.DepartmentId == department.Id && x.DivisionId.HasValue == false && x.UserType == "Department Chair").ToList();
            var departmentUsersCount = userCounts.Count(x => x.DepartmentId == department.Id);

            tblResponseCounts.Rows.Add(GetNewRow(level, "department", department.Id, department.Name, departmentUsersCount));

            foreach (var division in department.Divisions.Where(x => x.Active))
            {
                DivisionRows(userCounts, department, division, level + 1);
            }
        }

        /// <summary>
        /// The heading count includes items in the division's subdivisions. Each step row, however,
        /// lists only items attached directly to the division (no subdivision), yet computes its
        /// percentage against that full total. Example: 10 items in the division, 4 of them in
        /// subdivisions, 3 direct ones Not Started gives a 30% bar.
        /// </summary>
        private void DivisionRows(List<WorkflowProgressReportItem> userCounts, Department department, Division division, int level)
        {
            var divisionUsersCount = userCounts.Count(x => x.DivisionId == division.Id);
            tblResponseCounts.Rows.Add(GetNewRow(level, "division", division.Id, division.Name, divisionUsersCount));

            // Six step rows are emitted in a fixed order, each followed by one response row per
            // matching item. Step rows sit at level+1 and response rows at level+2, so from a
            // department at level 1 a division is level 2, its steps level 3 and its responses
            // level 4. Items whose Position matches none of the six strings appear only in the
            // heading count.
            var notStarted = userCounts.Where(x => x.DivisionId == division.Id && x.SubdivisionId.HasValue == false && x.Position == "Not Started").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level +1).ToString(), "Division" + division.Id, "Not Started", notStarted.Count, divisionUsersCount));
            foreach (var item in notStarted)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var started = userCounts.Where(x => x.DivisionId == division.Id && x.SubdivisionId.HasValue == false && x.Position == "Started").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Division" + division.Id, "Started", started.Count, divisionUsersCount));
            foreach (var item in started)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atDelegate = userCounts.Where(x => x.DivisionId == division.Id && x.SubdivisionId.HasValue == false && x.Position == "At Delegate").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Division" + division.Id, "At Delegate", atDelegate.Count, divisionUsersCount));
            foreach (var item in atDelegate)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atDivChief = userCounts.Where(x => x.DivisionId == division.Id && x.SubdivisionId.HasValue == false && x.Position == "At Division Chief").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Division" + division.Id, "At Division Chief", atDivChief.Count, divisionUsersCount));
            foreach (var item in atDivChief)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atDeptChair = userCounts.Where(x => x.DivisionId == division.Id && x.SubdivisionId.HasValue == false && x.Position == "At Department Chair").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Division" + division.Id, "At Department Chair", atDeptChair.Count, divisionUsersCount));
            foreach (var item in atDeptChair)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atCompleted = userCounts.Where(x => x.DivisionId == division.Id && x.SubdivisionId.HasValue == false && x.Position == "Completed").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Division" + division.Id, "Completed", atCompleted.Count, divisionUsersCount));
            foreach (var item in atCompleted)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            // Subdivisions are nested one level below the division heading, the same depth as the
            // division's own step rows.
            foreach (var subdivision in division.Subdivisions.Where(x => x.Active))
            {
                SubdivisionRows(userCounts, division, subdivision, level + 1);
            }
        }
        
        /// <summary>
        /// Mirrors DivisionRows for one subdivision. The heading total and every step's denominator
        /// are all items with this subdivision id, so the six step percentages add up to 100% apart
        /// from rounding and unlisted positions.
        /// </summary>
        private void SubdivisionRows(List<WorkflowProgressReportItem> userCounts, Division division, Subdivision subdivision, int level)
        {
            var subdivisionUsersCount = userCounts.Count(x => x.SubdivisionId == subdivision.Id);
            tblResponseCounts.Rows.Add(GetNewRow(level, "subdivision", subdivision.Id, subdivision.Name, subdivisionUsersCount));

            var notStarted = userCounts.Where(x => x.SubdivisionId == subdivision.Id && x.Position == "Not Started").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Subdivision" + division.Id, "Not Started", notStarted.Count, subdivisionUsersCount));
            foreach (var item in notStarted)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var started = userCounts.Where(x => x.SubdivisionId == subdivision.Id && x.Position == "Started").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Subdivision" + division.Id, "Started", started.Count, subdivisionUsersCount));
            foreach (var item in started)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atDelegate = userCounts.Where(x => x.SubdivisionId == subdivision.Id && x.Position == "At Delegate").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Subdivision" + division.Id, "At Delegate", atDelegate.Count, subdivisionUsersCount));
            foreach (var item in atDelegate)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atDivChief = userCounts.Where(x => x.SubdivisionId == subdivision.Id && x.Position == "At Division Chief").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Subdivision" + division.Id, "At Division Chief", atDivChief.Count, subdivisionUsersCount));
            foreach (var item in atDivChief)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atDeptChair = userCounts.Where(x => x.SubdivisionId == subdivision.Id && x.Position == "At Department Chair").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Subdivision" + division.Id, "At Department Chair", atDeptChair.Count, subdivisionUsersCount));
            foreach (var item in atDeptChair)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }

            var atCompleted = userCounts.Where(x => x.SubdivisionId == subdivision.Id && x.Position == "Completed").ToList();
            tblResponseCounts.Rows.Add(GetNewWorkflowStepRow("level" + (level + 1).ToString(), "Subdivision" + division.Id, "Completed", atCompleted.Count, subdivisionUsersCount));
            foreach (var item in atCompleted)
            {
                tblResponseCounts.Rows.Add(GetNewResponseRow("level" + (level + 2).ToString(), item));
            }
        }

        /// <summary>
        /// Builds a section heading row for a department, division or subdivision. The data-type
        /// and data-id attributes identify the row in the markup. Only level-1 headings start
        /// visible, and deeper ones are rendered hidden.
        /// </summary>
        private TableRow GetNewRow(int level, string type, int? id, string name, int count)
        {
            var newRow = new TableRow();
            newRow.CssClass = "level" + level.ToString() + " sectionHeading";
            newRow.Attributes.Add("data-type", type);
            newRow.Attributes.Add("data-id", id.ToString());
            if (newRow.CssClass.Contains("level1") == false)
            {
                newRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            var nameCell = new TableCell();
            var cb = new CheckBox();
            // The checkbox id combines "cb", the type passed through FirstCharToUpper, and the
            // entity id. This keeps ids of different section types apart even when their numeric
            // ids are equal.
            cb.ID = "cb" + type.FirstCharToUpper() + id.ToString();
            cb.Text = name;
            var selectControls = GetSelectControls(true);
            nameCell.Controls.Add(cb);
            nameCell.Controls.Add(selectControls);
            newRow.Cells.Add(nameCell);

            var countCell = new TableCell();
            countCell.CssClass = "count";
            countCell.Text = count.ToString();
            newRow.Cells.Add(countCell);

            return newRow;
        }

        /// <summary>
        /// Builds one workflow-step row with a bar chart of count/total. data-id is the step name
        /// lowercased with hyphens, e.g. "At Division Chief" becomes "at-division-chief". On this
        /// page it is always called with level+1 where level is at least 1, so step rows start
        /// hidden.
        /// </summary>
        private TableRow GetNewWorkflowStepRow(string cssClass, string prefix, string name, int count, int total)
        {
            var newRow = new TableRow();
            newRow.CssClass = cssClass;
            newRow.Attributes.Add("data-type", "step");
            newRow.Attributes.Add("data-id", name.Replace(" ", "-").ToLower());
            if (newRow.CssClass.Contains("level1") == false)
            {
                newRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            var nameCell = new TableCell();
            var cb = new CheckBox();
            // The prefix keeps checkbox ids for the same step distinct across sections, e.g.
            // prefix "Division7" with "Not Started" gives "cbStepDivision7NotStarted".
            cb.ID = "cbStep" + prefix + name.Replace(" ", string.Empty);
            cb.Text = name;
            var selectControls = GetSelectControls(false);
            nameCell.Controls.Add(cb);
            nameCell.Controls.Add(selectControls);
            newRow.Cells.Add(nameCell);

            var countCell = new TableCell();
            countCell.CssClass = "count";
            var chartBox = new Panel();
            chartBox.CssClass = "chart-box";

            var percent = 0;
            // A zero total leaves the bar at 0% instead of dividing by zero. Math.Round on a
            // decimal rounds halves to even, so 1 of 8 (12.5) shows 12% and 3 of 8 (37.5) shows
            // 38%.
            if (total > 0)
            {
                percent = Convert.ToInt32(Math.Round((Convert.ToDecimal(count) / Convert.ToDecimal(total)) * Convert.ToDecimal(100)));
            }
            var barFilled = new Panel();
            barFilled.Style.Add(HtmlTextWriterStyle.Width, percent.ToString() + "%");

            var percentageLabel = new Label();
            percentageLabel.Text = percent.ToString() + "%";

            chartBox.Controls.Add(barFilled);
            chartBox.Controls.Add(percentageLabel);

            var countLabel = new Label();
            countLabel.Text = count.ToString();

            countCell.Controls.Add(chartBox);
            countCell.Controls.Add(countLabel);
            newRow.Cells.Add(countCell);

            return newRow;
        }

        /// <summary>
        /// Builds one response row, always hidden at first. It carries the response id and the
        /// user's email as data attributes. The second cell has the "count" class but is left
        /// empty.
        /// </summary>
        private TableRow GetNewResponseRow(string cssClass, WorkflowProgressReportItem item)
        {
            var newRow = new TableRow();
            newRow.CssClass = cssClass;
            newRow.Attributes.Add("data-type", "response");
            newRow.Attributes.Add("data-id", item.ResponseId.ToString());
            newRow.Attributes.Add("data-email", item.UserEmail);
            newRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            var nameCell = new TableCell();
            var cb = new CheckBox();
            cb.ID = "cbResponse" + item.UserId.ToString();

            // The label is the user's name and review type, with a delegate name in parentheses
            // only when a primary delegate id is present.
            if (item.ResponseType == "Primary" && item.PrimaryDelegateId.HasValue)
            {
                cb.Text = item.UserDisplayName + " - " + item.ReviewType + " (" + item.PrimaryDelegateDisplayName + ")";
            }
            else if (item.ResponseType == "Secondary" && item.PrimaryDelegateId.HasValue)
            {
                cb.Text = item.UserDisplayName + " - " + item.ReviewType + " (" + item.SecondaryDelegateDisplayName + ")";
            }
            else
                cb.Text = item.UserDisplayName + " - " + item.ReviewType;

            // Uses the same show-meeting-date setting as the Excel export, appending the date as
            // MM/dd/yyyy.
            if (ddlShowMeetingDate.SelectedValue == "Yes" && item.MeetingDate.HasValue)
                cb.Text = cb.Text + " (" + item.MeetingDate.Value.ToString("MM/dd/yyyy") + ")";
            nameCell.Controls.Add(cb);
            newRow.Cells.Add(nameCell);

            var countCell = new TableCell();
            countCell.CssClass = "count";
            
            newRow.Cells.Add(countCell);

            return newRow;
        }

        /// <summary>
        /// Builds the hidden selection-link panel placed beside each heading or step checkbox.
        /// Section headings pass true and get the extra Select All link, while step rows pass
        /// false. The links have no URL set here and are identified only by their CSS classes.
        /// </summary>
        private Panel GetSelectControls(bool includeSelectAll)
        {
            var panel = new Panel();
            panel.CssClass = "select-controls";
            panel.Style.Add(HtmlTextWriterStyle.Display, "none");

            var hlSelectAll = new HyperLink();
            hlSelectAll.Text = "Select All";
            hlSelectAll.CssClass = "select-all";

            var sep1 = new Label();
            sep1.Text = "|";
            sep1.CssClass = "separator";

            var hlSelectChildren = new HyperLink();
            hlSelectChildren.Text = "Select Children";
            hlSelectChildren.CssClass = "select-children";

            var sep2 = new Label();
            sep2.Text = "|";
            sep2.CssClass = "separator";

            var hlDeselectAll = new HyperLink();
            hlDeselectAll.Text = "Deselect All";
            hlDeselectAll.CssClass = "deselect-all";

            if (includeSelectAll)
            {
                panel.Controls.Add(hlSelectAll);
                panel.Controls.Add(sep1);
            }
            panel.Controls.Add(hlSelectChildren);
            panel.Controls.Add(sep2);
            panel.Controls.Add(hlDeselectAll);

            return panel;
        }

        /// <summary>
        /// Years and the default choice come from the administration plugin for the current user.
        /// At most one year should be marked IsDefault, since a DropDownList rejects multiple
        /// selected items when it renders.
        /// </summary>
        private void PopulateYearList()
        {
            var administrationPlugin = PluginLoader.GetAdministrationPlugin();
            var years = administrationPlugin.GetReportYearFilterValues(currentUser);

            foreach (var year in years)
            {
                var item = new ListItem(year.Text, year.Value.ToString());
                item.Selected = year.IsDefault;

                ddlYear.Items.Add(item);
            }
        }

        /// <summary>
        /// A System Administrator gets an "Any" entry and every active department. Any other user
        /// sees only departments named in one of their assignments. The item list is rebuilt on
        /// every load.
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
                if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == department.Id) > 0)
                {
                    ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
                }
            }

            // Keeps the requested department if it survived the filtering. Otherwise the field is
            // replaced by whatever the list now reports as selected, so a department the user
            // cannot see, or one that was not posted, does not reach the report.
            if (selectedDepartmentId.HasValue && ddlDepartment.Items.FindByValue(selectedDepartmentId.ToString()) != null)
            {
                ddlDepartment.SelectedValue = selectedDepartmentId.Value.ToString();
            }
            else
            {
                selectedDepartmentId = ddlDepartment.SelectedValue.ToNullableInt();
            }
        }

        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            ddlDivision.Items.Clear();

            // The full division list with "Any" is offered to System Administrators and to users
            // holding a department-wide assignment, meaning one on the selected department with no
            // division. Everyone else sees only divisions they are individually assigned to, with
            // no "Any" entry.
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

            // The same reselect-or-replace step as for departments. A division id carried over
            // from a different department is not in the new list, so it is replaced.
            if (selectedDivisionId.HasValue && ddlDivision.Items.FindByValue(selectedDivisionId.ToString()) != null)
            {
                ddlDivision.SelectedValue = selectedDivisionId.Value.ToString();
            }
            else
            {
                selectedDivisionId = ddlDivision.SelectedValue.ToNullableInt();
            }
        }

        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            ddlSubdivision.Items.Clear();

            // The full list is granted in three ways: System Administrator, a department-wide
            // assignment on the selected department, or a division-wide assignment on the selected
            // division (no subdivision set). "Any" is added only when at least one subdivision
            // exists, so a division without subdivisions yields an empty list.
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

            // The same reselect-or-replace step. With an empty list, the selected subdivision ends
            // up as whatever the empty dropdown reports.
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
