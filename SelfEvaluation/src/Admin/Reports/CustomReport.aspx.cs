/*
 * Serves an administrator-only custom report page. It checks the logged-in user's role and
 * rebuilds cascading department, division and subdivision drop-downs, limited to that user's
 * administrator assignments. For the selected department it also writes JSON for evaluations,
 * divisions, subdivisions and titles into hidden fields. The three selected-id fields carry the
 * selection through the page lifecycle: OnInit reads them from raw posted form values or the query
 * string, then each Populate method replaces its field with a selection the rebuilt list allows,
 * so the next level is built from the reconciled parent. The export button gets report items from
 * the administration plugin, keeps those whose response ids were posted, and streams them as an
 * Excel workbook.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Plugins;
using Newtonsoft.Json;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using Newtonsoft.Json.Serialization;
using System.Text;
using System.IO;
using ClosedXML.Excel;
using SelfEvaluation.Domain.ValueTypes;

namespace SelfEvaluation.Admin.Reports
{
    public partial class CustomReport : System.Web.UI.Page
    {
        #region properties 
        /// <summary>
        /// Set in OnPreInit; later steps read its Id and UserType to decide which departments,
        /// divisions and subdivisions to list.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Selected ids shared by the lifecycle methods, where null means nothing is chosen at that
        /// level; each Populate method overwrites its field with the value its rebuilt list
        /// accepts.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;
        #endregion

        #region event handlers 
        protected override void OnPreInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;
            // Response.Redirect with only a URL ends the request, so the role check below is not
            // reached without a user; the current path and query go along as the redirect
            // parameter.
            if (currentUser == null)
            {
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            // Only the two administrator roles stay on the page; every other user type is sent to
            // the admin home page.
            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // During Init the controls have not yet loaded their posted values, so the raw form
            // value is read by the control's UniqueID; when it is absent, as on a first visit, the
            // query string supplies the id.
            selectedDepartmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();
            if (!selectedDepartmentId.HasValue)
            {
                selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();
            }

            selectedDivisionId = Request.Form.ToNullableInt(ddlDivision.UniqueID);
            if (!selectedDivisionId.HasValue)
            {
                selectedDivisionId = Request.QueryString.ToNullableInt("divisionId");
            }

            selectedSubdivisionId = Request.Form.ToNullableInt(ddlSubdivision.UniqueID);
            if (!selectedSubdivisionId.HasValue)
            {
                selectedSubdivisionId = Request.QueryString.ToNullableInt("subdivisionId");
            }
        }

        /// <summary>
        /// Runs on every request, postbacks included, so all lists are rebuilt each time from the
        /// current selection.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Departments
            DepartmentRepository departmentRepo = new DepartmentRepository();
            var departments = departmentRepo.GetAll();
            var assignmentRepo = new AdministratorAssignmentRepository();
            var assignments = assignmentRepo.GetForUser(currentUser.Id);
            // Only active departments are offered, and this call may replace selectedDepartmentId,
            // so the checks below see the reconciled value.
            PopulateDepartmentList(departments.Where(x => x.Active).ToList(), assignments);

            // Divisions
            if (selectedDepartmentId.HasValue)
            {
                Department selectedDepartment = departments.FirstOrDefault(x => x.Id == selectedDepartmentId.Value);
                PopulateDivisionList(selectedDepartment.Divisions.Where(x => x.Active).ToList(), assignments);

                // Subdivisions
                if (selectedDivisionId.HasValue)
                {
                    var selectedDivision = selectedDepartment.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId.Value);
                    PopulateSubdivisionList(selectedDivision.Subdivisions.Where(x => x.Active).ToList(), assignments);
                }
                else
                {
                    // No division is chosen, so the subdivision list is emptied instead of keeping
                    // entries from an earlier request.
                    ddlSubdivision.Items.Clear();
                }
            }
            else
            {
                ddlDivision.Items.Clear();
                ddlSubdivision.Items.Clear();
            }

            if (selectedDepartmentId.HasValue)
            {
                //Evaluations
                var evaluationRepo = new EvaluationRepository();
                // Evaluations are ordered newest year first, and within a year by review type
                // descending.
                var evaluations = evaluationRepo.EvaluationsForDepartment(selectedDepartmentId.Value)
                    .OrderByDescending(eval => eval.Year)
                    .ThenByDescending(eval => eval.ReviewType)
                    .ToList();

                List<EvaluationDto> evaluationDtos = new List<EvaluationDto>();
                foreach (Evaluation evaluation in evaluations)
                {
                    evaluationDtos.Add(new EvaluationDto(evaluation));
                }
                // The sorted evaluation entities are written to a hidden field as JSON.
                hfEvaluationsJson.Value = JsonHelper.Serialize(evaluations);

                // DepartmentFormObjects
                var selectedDepartment = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                List<DivisionDto> divisionDtos = new List<DivisionDto>();
                List<SubdivisionDto> subdivisionDtos = new List<SubdivisionDto>();
                // Only active divisions, and only the active subdivisions of those, are included;
                // subdivisions of every division go into one flat list rather than being nested
                // under their division.
                foreach (Division division in selectedDepartment.Divisions.Where(x => x.Active))
                {
                    divisionDtos.Add(new DivisionDto(division));
                    foreach (Subdivision subdivision in division.Subdivisions.Where(x => x.Active))
                    {
                        subdivisionDtos.Add(new SubdivisionDto(subdivision));
                    }
                }
                hfDivisionsJson.Value = JsonHelper.Serialize(divisionDtos);
                hfSubdivisionsJson.Value = JsonHelper.Serialize(subdivisionDtos);

                var titleRepo = new TitleRespository();
                var titles = titleRepo.GetAll();
                // Titles are split by TitleType; a title whose type is neither value ends up in
                // neither list.
                var hospTitles = titles.Where(x => x.TitleType == "Hospital").ToList();
                hfHospitalTitlesJson.Value = JsonConvert.SerializeObject(hospTitles);
                var medTitles = titles.Where(x => x.TitleType == "Medical School").ToList();
                hfMedSchoolTitlesJson.Value = JsonConvert.SerializeObject(medTitles);
            }
        }

        /// <summary>
        /// Runs on the export postback after OnLoad has rebuilt the lists, and reads the selection
        /// back from the drop-downs.
        /// </summary>
        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            bool excludeSecondaryResponses = ddlExcludeSecondary.SelectedValue == "Yes";
            // These locals shadow the class fields of the same names.
            var selectedDepartmentId = ddlDepartment.SelectedValue.ToNullableInt();
            var selectedDivisionId = ddlDivision.SelectedValue.ToNullableInt();
            var selectedSubdivisionId = ddlSubdivision.SelectedValue.ToNullableInt();

            List<CustomReportQueryExpression> expressions = JsonConvert.DeserializeObject<List<CustomReportQueryExpression>>(hfExportExpressions.Value,
                new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() });

            // Get the selected custom report items
            var admin = PluginLoader.GetAdministrationPlugin();
            var allReportItems = admin.GetCustomReportItems(UserSession.Current.LoginUser, selectedDepartmentId.Value, selectedDivisionId, selectedSubdivisionId, excludeSecondaryResponses, expressions);
            // Posted ids are comma-separated, so "12,15" yields 12 and 15; only items whose
            // ResponseId is one of those are exported, kept in the plugin's order.
            var selectedIds = hfExportIds.Value.Split(',').Select(x => x.ToNullableInt()).ToList();
            var selectedReportItems = allReportItems.Where(r => selectedIds.Contains(r.ResponseId)).ToList();

            XLWorkbook workbook = new XLWorkbook();
            int nextRowId;

            // Row 1 holds seven headers in columns A to G and each item fills the next row, so
            // three items occupy rows 2 to 4.
            var reportResponsesWorksheet = workbook.Worksheets.Add("Responses");
            reportResponsesWorksheet.Cell("A1").Value = "Department";
            reportResponsesWorksheet.Cell("B1").Value = "Division";
            reportResponsesWorksheet.Cell("C1").Value = "Subdivision";
            reportResponsesWorksheet.Cell("D1").Value = "Name";
            reportResponsesWorksheet.Cell("E1").Value = "Login";
            reportResponsesWorksheet.Cell("F1").Value = "Email";
            reportResponsesWorksheet.Cell("G1").Value = "ResponseType";
            nextRowId = 2;
            foreach (CustomReportItem reportItem in selectedReportItems)
            {
                reportResponsesWorksheet.Cell("A" + nextRowId).Value = reportItem.DepartmentName;
                reportResponsesWorksheet.Cell("B" + nextRowId).Value = reportItem.DivisionName;
                reportResponsesWorksheet.Cell("C" + nextRowId).Value = reportItem.SubdivisionName;
                reportResponsesWorksheet.Cell("D" + nextRowId).Value = reportItem.UserDisplayName;
                reportResponsesWorksheet.Cell("E" + nextRowId).Value = reportItem.UserLogin;
                reportResponsesWorksheet.Cell("F" + nextRowId).Value = reportItem.UserEmail;
                reportResponsesWorksheet.Cell("G" + nextRowId).Value = reportItem.ResponseType;
                nextRowId++;
            }
            // The header row is bolded, shaded and frozen so it stays visible while scrolling, and
            // columns A to G are then sized to their content.
            reportResponsesWorksheet.Row(1).Style.Font.Bold = true;
            reportResponsesWorksheet.Row(1).Style.Fill.BackgroundColor = XLColor.LightGray;
            reportResponsesWorksheet.SheetView.FreezeRows(1);
            reportResponsesWorksheet.Columns("A", "G").AdjustToContents();

            // Output already buffered is discarded so the response carries only the workbook.
            Response.Clear();
            Response.Buffer = true;
            Response.ContentEncoding = Encoding.UTF8;
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AddHeader("Content-Disposition", "attachment; filename=Workflow-Progress-Report.xlsx");

            // The workbook is saved to memory first so its length is known; because buffering is
            // on, the Content-Length header can still be added after the bytes are written.
            using (MemoryStream stream = new MemoryStream())
            {
                workbook.SaveAs(stream);
                stream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", stream.Length.ToString());
                stream.Close();
            }

            // Ending the response stops the page from rendering its HTML after the file.
            Response.Flush();
            Response.End();
        }
        #endregion

        #region helper methods 
        /// <summary>
        /// System administrators see every department passed in, and any other user sees only
        /// departments named in at least one of their assignments.
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            ddlDepartment.Items.Clear();
            foreach (var department in departments)
            {
                if (!(currentUser.UserType == "System Administrator") && assignments.Where(x => x.Department.Id == department.Id).Count() <= 0) { continue; }
                ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
            }
            // A requested department is kept only if it survived the filter; otherwise the field
            // takes whatever the rebuilt list reports as selected, which for a non-empty drop-down
            // is its first entry.
            if (selectedDepartmentId != null && ddlDepartment.Items.FindByValue(selectedDepartmentId.ToString()) != null)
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
            // If this is the system admin or there is an administrator assignment that just matches the department id (eg. divisionId is null), then show the "Any" option
            // in addition to showing all of the divisions. 
            if (currentUser.UserType == "System Administrator" || assignments.Where(x => x.Department.Id == selectedDepartmentId && x.Division == null).Count() > 0)
            {
                // The Any entry comes first with an empty value, so it becomes the selection when
                // no listed division was requested.
                ddlDivision.Items.Add(new ListItem("Any", string.Empty));
                foreach (var division in divisions)
                {
                    ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            // Otherwise, we need to selectively show divisions that the administrator has permission to view.
            else
            {
                foreach (var division in divisions)
                {
                    // Only divisions that one of the user's assignments names directly are listed,
                    // and no Any entry is offered.
                    if (assignments.Where(x => x.Division != null && x.Division.Id == division.Id).Count() > 0)
                    {
                        ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }
            
            // Same reconciliation as for departments: a missing or unlisted division falls back to
            // the list's current selection.
            if (selectedDivisionId != null && ddlDivision.Items.FindByValue(selectedDivisionId.ToString()) != null)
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
            // If this is the system admin or there is an administrator assignment that ends at the department level or the division level, then show the "Any" option
            // in addition to showing all of the subdivisions. 
            if (currentUser.UserType == "System Administrator" || assignments.Where(x => x.Department.Id == selectedDepartmentId && x.Division == null).Count() > 0 
                || assignments.Where(x => x.Division != null && x.Division.Id == selectedDivisionId && x.Subdivision == null).Count() > 0)
            {
                // Any is added only when there are subdivisions, so a division without them leaves
                // the list empty.
                if (subdivisions.Count > 0)
                    ddlSubdivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (var subdivision in subdivisions)
                {
                    ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            // Otherwise, we need to selectively show subdivisions that the administrator has permission to view.
            else
            {
                foreach (var subdivision in subdivisions)
                {
                    // A subdivision is listed only when an assignment names that exact
                    // subdivision.
                    if (assignments.Where(x => x.Subdivision != null && x.Subdivision.Id == subdivision.Id).Count() > 0)
                    {
                        ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }

            if (selectedSubdivisionId != null && ddlSubdivision.Items.FindByValue(selectedSubdivisionId.ToString()) != null)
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
