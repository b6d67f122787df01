/*
 * Builds an Excel workbook of one evaluation's responses for administrators and sends it to the
 * browser as a file download. The page lifecycle drives the work: OnPreInit checks the logged-in
 * user and role, OnInit reads department, division and evaluation ids from posted values with a
 * query-string fallback, and OnLoad rebuilds the three cascading drop-down lists, which can
 * replace or clear those ids. The export click handler then uses the ids OnLoad left behind and
 * writes one row per response. Header and value columns stay aligned because AddFieldHeaders and
 * AddResponseValues walk the same trimmed form-object list in the same order and advance the
 * column the same number of times for each object type.
 */
using ClosedXML.Excel;
using NHibernate.Util;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Admin.Reports
{
    public partial class DataExport : Page
    {
        /// <summary>
        /// Selection state shared between the lifecycle steps and the click handler; a new page
        /// instance is created per request, so these start null each time.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Null means no department chosen; PopulateDepartmentList may overwrite it with the list's
        /// own selection.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedYear = null;
        /// <summary>
        /// Holds an evaluation id even though it is read from the ddlYear control, whose item
        /// values are evaluation ids.
        /// </summary>
        private int? selectedEvaluationId = null;

        /// <summary>
        /// Access gate that runs before any control work; the single-argument Redirect ends the
        /// response, so an anonymous user never reaches the role check below.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                // Passes the current path and query so the login page can return here afterwards.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
            // Only these two user types may use the page; every other type is sent to the admin
            // home page.
            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        /// <summary>
        /// Reads Request.Form directly because at Init time the drop-downs have not yet loaded
        /// their posted values; a posted value wins, and the query string only fills in when
        /// nothing was posted for that list.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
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

            // The "year" query-string key is read as an evaluation id, matching the values stored
            // in ddlYear.
            selectedEvaluationId = FormValue.ToNullableInt(Request.Form, ddlYear.UniqueID);
            if (!selectedEvaluationId.HasValue)
            {
                selectedEvaluationId = FormValue.ToNullableInt(Request.QueryString, "year");
            }
        }

        /// <summary>
        /// Runs on every request, including the export postback, and before the click handler, so
        /// the list rebuild below validates the ids the export will use; a posted id that is not in
        /// a rebuilt list is replaced by that list's current selection.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            DepartmentRepository departmentRepo = new DepartmentRepository();
            // Departments are loaded once and reused to find the chosen department's divisions.
            List<Department> departments = departmentRepo.GetAll();
            AdministratorAssignmentRepository assignmentRepo = new AdministratorAssignmentRepository();
            List<AdministratorAssignment> assignments = assignmentRepo.GetForUser(currentUser.Id);
            // Must run first because it can change selectedDepartmentId, which the division and
            // year steps depend on.
            PopulateDepartmentList(departments, assignments);

            if (selectedDepartmentId.HasValue)
            {
                // The selected id is either kept because it appears in the list built from these
                // same departments, or taken from that list's selection.
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId.Value);
                PopulateDivisionList(department.Divisions.ToList(), assignments);
            }
            else
            {
                ddlDivision.Items.Clear();
            }

            // Runs after both department and division lists are settled, so it sees their final
            // ids.
            if (selectedDepartmentId.HasValue)
            {
                PopulateYearList(selectedDepartmentId.Value, selectedDivisionId);
            }
            else
            {
                ddlYear.Items.Clear();
                // With no department there are no evaluations to offer, so any evaluation id from
                // the form or query string is dropped, which disables export below.
                selectedEvaluationId = null;
            }

            // Follows the final evaluation id, after PopulateYearList may have reset or cleared
            // it.
            if (selectedEvaluationId.HasValue)
            {
                btnExport.Enabled = true;
            }
            else
            {
                btnExport.Enabled = false;
            }
        }

        /// <summary>
        /// Export handler; runs after OnLoad, so the ids here already passed list validation. The
        /// workbook is built in memory, written to the response, and the request is ended.
        /// </summary>
        protected void btnExport_Click(object sender, EventArgs e)
        {
            // Produces no output when no evaluation survived the list checks.
            if (!selectedEvaluationId.HasValue)
            {
                return;
            }

            // Load all the objects and their associated properties up front so we don't make multiple round trips to the SQL server
            EvaluationRepository evaluationRepo = new EvaluationRepository();
            Evaluation evaluation = evaluationRepo.GetById(selectedEvaluationId.Value);
            ResponseRepository responseRepo = new ResponseRepository();
            List<Response> responses = responseRepo.GetResponsesForEvaluation(evaluation.Id);
            if (selectedDivisionId.HasValue)
            {
                // Chooses which of the user's divisions to compare by response type: a "Secondary"
                // response is matched on SecondaryDivision, anything else on PrimaryDivision. A
                // user lacking that division yields null, which never equals a set id, so the
                // response is dropped. Example: type "Secondary", secondary division 7, selected
                // 7, kept regardless of primary division.
                responses = responses.FindAll(x => (x.ResponseType == "Secondary" ? x.User.SecondaryDivision : x.User.PrimaryDivision)?.Id == selectedDivisionId);
            }

            // Columns A to D are fixed; form-object columns start at column 5 (E), on both the
            // header row and each data row.
            var wb = new XLWorkbook();
            var sheet = wb.Worksheets.Add("Users");
            sheet.Cell("A1").Value = "Login";
            sheet.Cell("B1").Value = "First Name";
            sheet.Cell("C1").Value = "Last Name";
            sheet.Cell("D1").Value = "Comments";

            // Populate the remaining headers
            AddFieldHeaders(sheet, 1, 5, evaluation);

            // Populate the rows with data
            int row = 2;
            // Data starts on row 2 under the headers; column 4 takes the comments and column 5
            // onward the answers, in header order.
            foreach(var response in responses)
            {
                sheet.Cell("A" + row).Value = response.User.Login;
                sheet.Cell("B" + row).Value = response.User.FirstName;
                sheet.Cell("C" + row).Value = response.User.LastName;
                AddComments(sheet, row, 4, response);
                AddResponseValues(sheet, row, 5, evaluation, response);

                row++;
            }

            //Format headers
            sheet.Row(1).Style.Font.Bold = true;
            sheet.Row(1).Style.Fill.BackgroundColor = XLColor.LightGray;
            sheet.SheetView.FreezeRows(1);
            // Only columns A through AH are auto-sized; columns beyond AH keep the default width.
            sheet.Columns("A", "AH").AdjustToContents();

            // Discards any page output buffered so far so the workbook is the only body sent.
            Response.Clear();
            Response.Buffer = true;
            Response.ContentEncoding = Encoding.UTF8;
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // The file name is the evaluation year and department name joined by a hyphen, plus
            // ".xlsx".
            Response.AddHeader("Content-Disposition", "attachment; filename=" + BuildFileName(evaluation) + ".xlsx");

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // With buffering on, the Content-Length header added after the body is written
                // still goes out ahead of it.
                wb.SaveAs(memoryStream);
                memoryStream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", memoryStream.Length.ToString());
                memoryStream.Close();
            }

            Response.Flush();
            // Stops further page processing so no page markup is appended to the file.
            Response.End();
        }

        /// <summary>
        /// Writes one header per output column along the given row, starting at the given column.
        /// Each form-object type decides how many columns it takes; types that match no branch take
        /// none here and none in AddResponseValues. The trimming flag is passed exactly as in
        /// AddResponseValues so both walk the same list.
        /// </summary>
        private void AddFieldHeaders(IXLWorksheet worksheet, int row, int column, Evaluation evaluation)
        {
            foreach (var formObject in evaluation.TrimmedFormObjects(currentUser.UserType == "System Administrator"))
            {
                if (formObject is SelfEvaluation.Domain.Entities.FormObjects.CheckboxesObject)
                {
                    foreach (var field in (formObject as SelfEvaluation.Domain.Entities.FormObjects.CheckboxesObject).Fields)
                    {
                        // A checkbox group takes one column per checkbox, headed by that
                        // checkbox's own label.
                        worksheet.Cell(row, column).Value = (field as SelfEvaluation.Domain.Entities.FormObjects.CheckboxField).Properties.LabelText;
                        column++;
                    }
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.CheckedParagraphObject)
                {
                    worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.CheckedParagraphObject).Properties.LabelText;
                    column++;
                    // A checked paragraph takes two columns, the checkbox and its text, the second
                    // headed with the label plus " Details".
                    worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.CheckedParagraphObject).Properties.LabelText + " Details";
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.DropDownObject)
                {
                    worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.DropDownObject).Properties.LabelText;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.FileUploadObject)
                {
                    worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.FileUploadObject).Properties.LabelText;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject)
                {
                    worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject).Properties.LabelText;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.SingleLineTextObject)
                {
                    worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.SingleLineTextObject).Properties.LabelText;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.TableObject)
                {
                    // A table takes one column per field, and every one of those headers carries
                    // the table's own label.
                    foreach (var field in (formObject as SelfEvaluation.Domain.Entities.FormObjects.TableObject).Fields)
                    {
                        worksheet.Cell(row, column).Value = (formObject as SelfEvaluation.Domain.Entities.FormObjects.TableObject).Properties.LabelText;
                        column++;
                    }
                }
            }
        }

        /// <summary>
        /// Joins all of a response's comments into one cell, each as a "name - timestamp" line
        /// followed by the text on its own line. The timestamp is month/day/year with a 12-hour
        /// clock and AM/PM, and ModifiedOn must be set on every comment. No comments gives an empty
        /// cell.
        /// </summary>
        private void AddComments(IXLWorksheet worksheet, int row, int column, Response response)
        {
            string comments = "";
            foreach (var comment in response.Comments)
            {
                comments += string.Format("{0} - {1}\n{2}\n", comment.User.DisplayName, comment.ModifiedOn.Value.ToString("MM/dd/yyyy hh:mm tt"), comment.Text);
            }
            worksheet.Cell(row, column).Value = comments;
        }

        /// <summary>
        /// Writes one row of answers, looking each value up with FirstOrDefault by form-object id,
        /// plus field id for multi-field objects, so the first match is used and a missing value
        /// leaves the cell blank. Every branch must advance the column exactly as its
        /// AddFieldHeaders branch does, or later answers shift under the wrong headers.
        /// </summary>
        private void AddResponseValues(IXLWorksheet worksheet, int row, int column, Evaluation evaluation, Response response)
        {
            foreach (var formObject in evaluation.TrimmedFormObjects(currentUser.UserType == "System Administrator"))
            {
                if (formObject is SelfEvaluation.Domain.Entities.FormObjects.CheckboxesObject)
                {
                    foreach (var checkbox in (formObject as SelfEvaluation.Domain.Entities.FormObjects.CheckboxesObject).Fields)
                    {
                        var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id && rv.Field.Id == checkbox.Id);
                        // "X" only when a value exists and its BoolValue is true; false, null or
                        // absent all give a blank cell.
                        worksheet.Cell(row, column).Value = responseValue != null && responseValue.BoolValue.HasValue && responseValue.BoolValue.Value ? "X" : string.Empty;
                        column++;
                    }
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.CheckedParagraphObject)
                {
                    // The two columns are matched separately against the paragraph's Checkbox and
                    // TextArea field ids.
                    var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id && rv.Field.Id == (formObject as SelfEvaluation.Domain.Entities.FormObjects.CheckedParagraphObject).Checkbox.Id);
                    worksheet.Cell(row, column).Value = responseValue != null && responseValue.BoolValue.HasValue && responseValue.BoolValue.Value ? "X" : string.Empty;
                    column++;

                    responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id && rv.Field.Id == (formObject as SelfEvaluation.Domain.Entities.FormObjects.CheckedParagraphObject).TextArea.Id);
                    // Free text passes through CleanInvalidXmlChars before reaching the cell;
                    // drop-down, file-upload and table values are written as stored.
                    worksheet.Cell(row, column).Value = responseValue != null ? responseValue.StringValue.CleanInvalidXmlChars() : string.Empty;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.DropDownObject)
                {
                    // Drop-downs and file uploads match on object id alone, since each has a
                    // single value.
                    var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id);
                    worksheet.Cell(row, column).Value = responseValue != null ? responseValue.StringValue : string.Empty;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.FileUploadObject)
                {
                    var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id);
                    worksheet.Cell(row, column).Value = responseValue != null ? responseValue.StringValue : string.Empty;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject)
                {
                    var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id);
                    if (responseValue == null)
                    {
                        worksheet.Cell(row, column).Value = string.Empty;
                    }
                    else if (responseValue.StringValue.Length > 32767)
                    {
                        worksheet.Cell(row, column).Value = string.Empty;
                    }
                    else
                    {
                        worksheet.Cell(row, column).Value = responseValue.StringValue.CleanInvalidXmlChars();
                    }
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.SingleLineTextObject)
                {
                    var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id);
                    worksheet.Cell(row, column).Value = responseValue != null ? responseValue.StringValue.CleanInvalidXmlChars() : string.Empty;
                    column++;
                }
                else if (formObject is SelfEvaluation.Domain.Entities.FormObjects.TableObject)
                {
                    foreach (var tableField in (formObject as SelfEvaluation.Domain.Entities.FormObjects.TableObject).Fields)
                    {
                        // Each table field is matched by its own field id, giving one column per
                        // field.
                        var responseValue = response.ResponseValues.FirstOrDefault(rv => rv.Object.Id == formObject.Id && rv.Field.Id == tableField.Id);
                        worksheet.Cell(row, column).Value = responseValue != null ? responseValue.StringValue : string.Empty;
                        column++;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the year and the department name with a hyphen; the caller adds the extension.
        /// </summary>
        string BuildFileName(Evaluation evaluation)
        {
            List<string> parts = new List<string>();
            parts.Add(evaluation.Year.ToString());
            parts.Add(evaluation.Department.Name);
            return string.Join("-", parts.ToArray());
        }

        #region DropDown Lists
        /// <summary>
        /// System administrators get an "Any" entry first and every department; other users see
        /// only departments that have one of their assignments. A selected id is kept only if it is
        /// in the rebuilt list; otherwise the id becomes the list's selection, which on a drop-down
        /// with items is the first entry.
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
                    ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
            }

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
        /// A system administrator, or a user assigned to the selected department with no division,
        /// gets "Any" plus every division; others get only divisions named in one of their
        /// assignments. The selected id is then kept or replaced exactly as in
        /// PopulateDepartmentList.
        /// </summary>
        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            ddlDivision.Items.Clear();

            // if they're administrato at a dept level , then they can see all divisions
            if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == selectedDepartmentId && x.Division == null) > 0)
            {
                ddlDivision.Items.Add(new ListItem("Any", string.Empty));
                foreach (var division in divisions)
                {
                    ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {   // only show divisions they have access to
                foreach (var division in divisions)
                {
                    if (assignments.Count(x => x.Division != null && x.Division.Id == division.Id) > 0)
                    {
                        ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }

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
        /// Lists the department's evaluations, newest year first, labelled "year - review type"
        /// with the evaluation id as the value. If the current id is not among them, for example an
        /// id from another department after the department was changed, the newest evaluation is
        /// selected instead; an empty list leaves the id null, which disables export.
        /// </summary>
        private void PopulateYearList(int departmentId, int? divisionId)
        {
            EvaluationRepository repository = new EvaluationRepository();
            List<Evaluation> evaluations = repository.EvaluationsForDepartment(departmentId);

            // Sorting uses Year.Value, so every evaluation returned here needs a year.
            evaluations.Sort((x, y) => y.Year.Value.CompareTo(x.Year.Value));
            ddlYear.Items.Clear();
            foreach (var evaluation in evaluations)
            {
                ddlYear.Items.Add(new ListItem(evaluation.Year.Value.ToString() + " - " + evaluation.ReviewType, evaluation.Id.ToString()));
            }

            if (selectedEvaluationId.HasValue && evaluations.Any(e => e.Id == selectedEvaluationId.Value))
            {
                ddlYear.SelectedValue = selectedEvaluationId.Value.ToString();
            }
            else
            {
                selectedEvaluationId = null;
                if (ddlYear.Items.Count > 0)
                {
                    ddlYear.SelectedIndex = 0;
                    selectedEvaluationId = FormValue.ToNullableInt(ddlYear.SelectedValue);
                }
            }
        }

        #endregion
    }
}
