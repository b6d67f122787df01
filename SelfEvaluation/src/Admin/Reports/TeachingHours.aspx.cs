/*
 * Admin report page that exports each person's hour totals for a chosen department and year as an
 * Excel .xls download. OnPreInit sends anonymous users to the login page and sends users who are
 * neither system nor faculty administrators to the admin home. OnInit reads the department and
 * year from the posted dropdowns, falling back to the query string, before the lists are rebuilt.
 * OnLoad fills the department list and then the year list for that department, and shows the run
 * button only when a department is known. The run handler gets rows from the administration plugin
 * and streams them as a one-sheet workbook.
 */
using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Admin.Reports
{
    public class TeachingHours : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected System.Web.UI.WebControls.DropDownList ddlDepartment;
        protected System.Web.UI.WebControls.DropDownList ddlYear;
        protected System.Web.UI.WebControls.Panel pnlRunButton;
        protected System.Web.UI.WebControls.Button btnRun;

        protected override void OnPreInit(EventArgs e)
        {
            // Redirect(url) ends the response by default, so an anonymous visitor never reaches
            // OnLoad, which reads currentUser.Id.
            currentUser = UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
            else if (currentUser.UserType != "System Administrator" 
                && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The value is read straight from Request.Form by UniqueID because OnInit runs before
            // postback data reaches the dropdown. When no posted department is usable, the
            // 'departmentId' query parameter is tried.
            selectedDepartmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();
            if (!selectedDepartmentId.HasValue)
            {
                selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();
            }

            // Year follows the same order: the posted dropdown value first, then the 'year' query
            // parameter.
            selectedYear = FormValue.ToNullableInt(Request.Form, ddlYear.UniqueID);
            if (!selectedYear.HasValue)
            {
                selectedYear = FormValue.ToNullableInt(Request.QueryString, "year");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            DepartmentRepository departmentRepo = new DepartmentRepository();
            List<Department> allDepartments = departmentRepo.GetAll();
            AdministratorAssignmentRepository assignmentRepo = new AdministratorAssignmentRepository();
            // Assignments limit which departments a non-system administrator is offered; see
            // PopulateDepartmentList.
            List<AdministratorAssignment> adminAssignments = assignmentRepo.GetForUser(currentUser.Id);
            // PopulateDepartmentList may replace selectedDepartmentId with the dropdown's
            // selection, so the check below sees the corrected value.
            PopulateDepartmentList(allDepartments, adminAssignments);
            if (selectedDepartmentId.HasValue)
            {
                PopulateYearList(selectedDepartmentId.Value);
                pnlRunButton.Visible = true;
            }
            else
            {
                // With no department there are no years to offer, so the list is emptied and the
                // run button is hidden.
                ddlYear.Items.Clear();
                pnlRunButton.Visible = false;
            }

        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            // Without a year, no report is built and the page renders as usual.
            if (!selectedYear.HasValue)
            {
                return;
            }
            // The department is passed as a nullable value along with the current user, so any
            // further filtering of rows is left to the plugin.
            List<TeachingHoursReportItem> teachingHoursItems = plugin.GetTeachingHoursReportItems(currentUser, selectedDepartmentId, selectedYear.Value);

            // HSSF writes the binary .xls format, which matches the filename and content type sent
            // below.
            HSSFWorkbook workbook = HSSFWorkbook.Create(NPOI.HSSF.Model.InternalWorkbook.CreateWorkbook());
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("Sheet1");

            int rowNum = 0;
            int colNum = 0;

            IRow row = sheet.CreateRow(rowNum);
            HSSFCellStyle headerStyle = (HSSFCellStyle)workbook.CreateCellStyle();
            IFont headerFont = workbook.CreateFont();
            headerFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
            headerFont.Color = (short)NPOI.HSSF.Util.HSSFColor.White.Index;
            headerStyle.SetFont(headerFont);
            headerStyle.FillForegroundColor = (short)NPOI.HSSF.Util.HSSFColor.RoyalBlue.Index;
            headerStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            // Each header cell is also given the style in the loop below, because a created cell
            // carries its own style.
            row.RowStyle = headerStyle;
            row.CreateCell(colNum).SetCellValue("Name");
            colNum++;
            row.CreateCell(colNum).SetCellValue("Patient Care Hours");
            colNum++;
            row.CreateCell(colNum).SetCellValue("Teaching Hours");
            colNum++;
            row.CreateCell(colNum).SetCellValue("Research Hours");
            colNum++;
            row.CreateCell(colNum).SetCellValue("Admin Work Hours");
            colNum++;
            row.CreateCell(colNum).SetCellValue("Other Hours");
            colNum++;

            // colNum is 6 after the six headers, so cells 0 to 5 of row 0 are styled.
            for (int i = 0; i < colNum; i++)
            {
                ICell cell = sheet.GetRow(0).GetCell(i);
                cell.CellStyle = headerStyle;
            }

            rowNum++;
            // Each item becomes one row, starting at row 1. colNum is reset for each row and ends
            // at 6, and with no items it stays 6 from the header, so the autosize loop below
            // always covers the six columns.
            foreach (TeachingHoursReportItem item in teachingHoursItems)
            {
                row = sheet.CreateRow(rowNum);
                colNum = 0;
                row.CreateCell(colNum).SetCellValue(item.UserDisplayName);
                colNum++;
                row.CreateCell(colNum).SetCellValue(item.PatientCareHours);
                colNum++;
                row.CreateCell(colNum).SetCellValue(item.TeachingHours);
                colNum++;
                row.CreateCell(colNum).SetCellValue(item.ResearchHours);
                colNum++;
                row.CreateCell(colNum).SetCellValue(item.AdminWorkHours);
                colNum++;
                row.CreateCell(colNum).SetCellValue(item.OtherHours);
                colNum++;
                rowNum++;
            }

            for (int i = 0; i < colNum; i++)
            {
                sheet.AutoSizeColumn(i);
            }

            // The whole workbook is written to memory first so its bytes can be sent in a single
            // BinaryWrite.
            using (System.IO.MemoryStream exportData = new System.IO.MemoryStream())
            {
                workbook.Write(exportData);

                // Clear discards any buffered page output so only the file bytes are sent, and End
                // stops the page from rendering after the download.
                Response.Clear();
                Response.Buffer = true;
                Response.AddHeader("Content-Disposition", "attachment; filename=TeachingHours.xls");
                Response.ContentEncoding = System.Text.Encoding.UTF8;
                Response.ContentType = "application/ms-excel";
                Response.BinaryWrite(exportData.ToArray());
                Response.Flush();
                Response.End();
            }
        }

        /// <summary>
        /// A system administrator gets an 'Any' entry with an empty value followed by every
        /// department. Any other user sees only departments that match at least one of their
        /// assignments.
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
                if ((currentUser.UserType != "System Administrator") &&
                    (assignments.Count(x => x.Department.Id == department.Id) <= 0))
                {
                    continue;
                }

                ddlDepartment.Items.Add(new System.Web.UI.WebControls.ListItem(department.Name, department.Id.ToString()));
            }

            // A requested department is kept only if it appears in the built list. Otherwise the
            // dropdown's default selection, its first item, becomes the department; for a system
            // administrator that is 'Any'.
            if (selectedDepartmentId.HasValue && ddlDepartment.Items.FindByValue(selectedDepartmentId.ToString()) != null)
            {
                ddlDepartment.SelectedValue = selectedDepartmentId.Value.ToString();
            }
            else
            {
                selectedDepartmentId = ddlDepartment.SelectedValue.ToNullableInt();
            }
        }

        private void PopulateYearList(int departmentId)
        {
            EvaluationRepository evaluationRepo = new EvaluationRepository();
            List<Evaluation> evaluations = evaluationRepo.EvaluationsForDepartment(departmentId);
            // Evaluations are sorted by Year in descending order, so the newest year comes right
            // after the blank entry.
            evaluations.Sort(new Comparison<Evaluation>((x, y) => y.Year.Value.CompareTo(x.Year.Value)));
            ddlYear.Items.Clear();
            // The leading empty item lets the list show no year.
            ddlYear.Items.Add(new System.Web.UI.WebControls.ListItem(string.Empty, string.Empty));
            foreach (Evaluation evaluation in evaluations)
            {
                ddlYear.Items.Add(new System.Web.UI.WebControls.ListItem(evaluation.Year.Value.ToString(), evaluation.Year.Value.ToString()));
            }

            if (selectedYear.HasValue && ddlYear.Items.FindByValue(selectedYear.Value.ToString()) != null)
            {
                ddlYear.SelectedValue = selectedYear.Value.ToString();
            }
            else
            {
                // A missing or unlisted year falls back to index 1, the newest year, when any
                // evaluation exists. With only the blank item, selectedYear stays null and
                // btnRun_Click returns without building a report.
                selectedYear = null;
                if (ddlYear.Items.Count > 1)
                {
                    ddlYear.SelectedIndex = 1;
                    selectedYear = FormValue.ToNullableInt(ddlYear.SelectedValue);
                }
            }
        }

        /// <summary>
        /// These fields are set in OnPreInit and OnInit and adjusted by the Populate methods before
        /// btnRun_Click reads them.
        /// </summary>
        private User currentUser = null;
        private int? selectedDepartmentId = null;
        private int? selectedYear = null;
    }
}
