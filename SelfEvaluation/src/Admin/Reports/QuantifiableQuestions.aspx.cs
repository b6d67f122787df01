/*
 * Builds an admin report of answers to the selected drop-down and checkbox questions of one
 * evaluation, grouped by department, division and subdivision, and exports it. OnPreInit limits
 * access to two administrator types, and OnInit reads the scope and question ids from the query
 * string into fields. OnLoad then builds tblAnswerData on every request through RunReport, which
 * walks each selected form object down PrintFieldRows, DivisionRows and SubdivisionRows, adding
 * header, count, selection and per-response rows. Each export handler asks the administration
 * plugin for the report items again with the same fields. btnExportExcel_Click and
 * btnExportCVs_Click limit their output to the comma-separated response ids posted in hfExportIds.
 * The departments field must be loaded before PrintFieldRows runs, and RunReport loads it first.
 */
namespace SelfEvaluation.Admin.Reports
{
    using ClosedXML.Excel;
    using HtmlAgilityPack;
    using ICSharpCode.SharpZipLib.Zip;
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

    public partial class QuantifiableQuestions : System.Web.UI.Page
    {
        /// <summary>
        /// Logged-in user taken from the session in OnPreInit and passed to the plugin with every
        /// report item query.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Scope ids from the query string; the narrowest non-null one decides where PrintFieldRows
        /// starts. The department id is read with .Value in every plugin query, so a request
        /// without it throws InvalidOperationException there.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;
        /// <summary>
        /// Evaluation that supplies the form objects and their texts; it is read with .Value, so
        /// the query string must carry it.
        /// </summary>
        private int? evaluationId = null;
        /// <summary>
        /// Ids of the form objects to report on, parsed in OnInit; also passed to the plugin so the
        /// items cover only these questions.
        /// </summary>
        private List<int> selectedFormObjectIds = new List<int>();
        /// <summary>
        /// Passed to the plugin unchanged; this page does no filtering of its own on it.
        /// </summary>
        private bool excludeSecondary = false;
        /// <summary>
        /// When true, response rows show each response's details text and the Excel export adds a
        /// Details column O.
        /// </summary>
        private bool showFreeText = false;
        private bool showDepartmentTotals = true;
        /// <summary>
        /// All departments, loaded by RunReport and btnExportExcel_Click; PrintFieldRows looks up
        /// the selected department, division and subdivision in this list.
        /// </summary>
        private List<Department> departments = null;

        protected override void OnPreInit(EventArgs e)
        {
            // Runs in OnPreInit so the redirects below happen before any controls or report data
            // are built.
            this.currentUser = UserSession.Current.LoginUser;

            // Response.Redirect with a single argument ends the request, so an anonymous user
            // never reaches the role check below; the current path and query go along so
            // Login.aspx can send the user back here.
            if (this.currentUser == null)
            {
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            // Only these two user types may view the report; every other logged-in type is sent to
            // the admin home page.
            if (this.currentUser.UserType != "System Administrator"
                && this.currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Every value comes from the query string, so the first request and the postbacks from
            // the export buttons see the same scope and questions.
            selectedDepartmentId = FormValue.ToNullableInt(Request.QueryString, "departmentId");
            selectedDivisionId = FormValue.ToNullableInt(Request.QueryString, "divisionId");
            selectedSubdivisionId = FormValue.ToNullableInt(Request.QueryString, "subdivisionId");
            evaluationId = FormValue.ToNullableInt(Request.QueryString, "evaluationId");
            excludeSecondary = FormValue.ToBool(Request.QueryString, "excludeSecondary");
            showFreeText = FormValue.ToBool(Request.QueryString, "showFreeText");

            // A list such as 12,15,20 becomes the ints 12, 15 and 20; an empty or non-numeric
            // piece, for example after a trailing comma, makes Convert.ToInt32 throw
            // FormatException.
            string formObjectIds = Request.QueryString["formObjectIds"];
            string[] ids = formObjectIds.Split(',');

            foreach (string id in ids)
            {
                selectedFormObjectIds.Add(Convert.ToInt32(id));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Rebuilds the on-screen table on every request, postbacks included, with isExport
            // false so bars are drawn as sized spans rather than characters.
            RunReport(tblAnswerData, false);
        }

        /// <summary>
        /// Builds a separate table with isExport true, so bars become runs of pipe characters, then
        /// sends its rendered HTML with an Excel content type and an .xls file name.
        /// </summary>
        protected void lbExport_Click(object sender, EventArgs e)
        {
            Table table = new Table();

            RunReport(table, true);

            Response.Clear();
            Response.ContentType = "application/vnd.ms-excel";
            Response.AddHeader("Content-Disposition", "inline;filename=Export.xls");

            StringWriter sw = new StringWriter();
            HtmlTextWriter htw = new HtmlTextWriter(sw);

            // Rendering the detached table writes only its own markup with its inline styles; none
            // of the page layout is included.
            table.RenderControl(htw);

            Response.Write(sw.ToString());
            // Response.End stops the page so nothing is appended after the table markup.
            Response.End();
        }

        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            // Response ids chosen on the page, comma-separated; ToNullableInt turns each piece
            // into an int? so it can be compared with ResponseId.
            string[] ids = hfExportIds.Value.Split(',');
            List<int?> selectedIds = ids.Select(x => x.ToNullableInt()).ToList();

            DepartmentRepository departmentRepo = new DepartmentRepository();
            departments = departmentRepo.GetAll();

            EvaluationRepository evaluationRepo = new EvaluationRepository();
            Evaluation evaluation = evaluationRepo.GetById(evaluationId.Value);
            // Keeps the evaluation's own order of form objects; the Count test is a membership
            // check against selectedFormObjectIds.
            List<FormObjectBase> formObjects = evaluation.FormObjects.Where(x => selectedFormObjectIds.Count(y => y == x.Id) > 0).ToList();

            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            // The full item list is kept because the counts below are taken over every item in
            // scope, while only the written rows are limited to the selected responses.
            List<QuantifiableQuestionsReportItem> items = plugin.GetQuantifiableQuestionsReportItems(currentUser, selectedDepartmentId.Value, selectedDivisionId, selectedSubdivisionId, excludeSecondary, selectedFormObjectIds);

            var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("Responses");

            // Columns A to N are always present; O is added only with showFreeText, matching the
            // cells written for each row.
            ws.Cell("A1").Value = "Question";
            ws.Cell("B1").Value = "Answer";
            ws.Cell("C1").Value = "Department";
            ws.Cell("D1").Value = "Department Count";
            ws.Cell("E1").Value = "Department Percent";
            ws.Cell("F1").Value = "Division";
            ws.Cell("G1").Value = "Division Count";
            ws.Cell("H1").Value = "Division Percent";
            ws.Cell("I1").Value = "Subdivision";
            ws.Cell("J1").Value = "Subdivision Count";
            ws.Cell("K1").Value = "Subdivision Percent";
            ws.Cell("L1").Value = "Name";
            ws.Cell("M1").Value = "Login";
            ws.Cell("N1").Value = "Email";

            if (showFreeText)
            {
                ws.Cell("O1").Value = "Details";
            }

            // Row 1 holds the headers, so data starts at row 2.
            int currentRow = 2;

            // One sheet row per item, not per response: a response that answered several selected
            // fields appears once for each of them.
            foreach (QuantifiableQuestionsReportItem item in items.Where(i => selectedIds.Contains(i.ResponseId)))
            {
                // Finds the item's question and the exact field answered; if the form object is
                // missing, the question text stays empty and formField stays null, so every count
                // and percent stays 0.
                FormObjectBase formObject = formObjects.FirstOrDefault(x => x.Id == item.FormObjectId);
                FormFieldBase formField = null;
                string questionText = string.Empty;

                if (formObject != null)
                {
                    questionText = formObject.ObjectKey;

                    if (formObject is DropDownObject)
                    {
                        DropDownObject dropDownObject = formObject as DropDownObject;
                        if (!string.IsNullOrEmpty(dropDownObject.Properties.LabelText))
                        {
                            questionText += " - " + dropDownObject.Properties.LabelText;
                        }

                        formField = dropDownObject.Field;
                    }
                    else if (formObject is CheckboxesObject)
                    {
                        CheckboxesObject checkboxesObject = formObject as CheckboxesObject;
                        if (!string.IsNullOrEmpty(checkboxesObject.Properties.LabelText))
                        {
                            questionText += " - " + checkboxesObject.Properties.LabelText;
                        }

                        // A checkboxes question has several fields, so the item's FieldId picks
                        // the one this answer belongs to.
                        formField = checkboxesObject.Fields.FirstOrDefault(x => x.Id == item.FieldId);
                    }
                    else if (formObject is CheckedParagraphObject)
                    {
                        CheckedParagraphObject checkedParagraphObject = formObject as CheckedParagraphObject;
                        if (!string.IsNullOrEmpty(checkedParagraphObject.Properties.LabelText))
                        {
                            questionText += " - " + checkedParagraphObject.Properties.LabelText;
                        }

                        formField = checkedParagraphObject.Checkbox;
                    }
                }

                int countDepartment = 0;
                double percentDepartment = 0;
                int countDivision = 0;
                double percentDivision = 0;
                int countSubdivision = 0;
                double percentSubdivision = 0;

                // For a drop-down, an item counts when it is in the same unit, for the same field,
                // with the same AnswerString. Example: 3 matching items in a department whose
                // DepartmentResponseCount is 12 give 3 / 12 * 100 = 25, rounded to two places.
                if (formField is DropDownField)
                {
                    DropDownField dropDownField = formField as DropDownField;

                    // department
                    countDepartment = items.Where(x => x.DepartmentId == item.DepartmentId && x.FieldId == formField.Id && x.AnswerString == item.AnswerString).Count();
                    percentDepartment = Math.Round((double)countDepartment / (double)item.DepartmentResponseCount.Value * 100, 2);

                    // division
                    countDivision = items.Where(x => x.DivisionId == item.DivisionId && x.FieldId == formField.Id && x.AnswerString == item.AnswerString).Count();
                    percentDivision = Math.Round((double)countDivision / (double)item.DivisionResponseCount.Value * 100, 2);

                    // subdivision
                    countSubdivision = items.Where(x => item.SubdivisionId.HasValue && x.SubdivisionId == item.SubdivisionId && x.FieldId == formField.Id && x.AnswerString == item.AnswerString).Count();

                    // A null SubdivisionResponseCount compares as false here, as 0 does, so the
                    // percent stays 0 instead of being divided by nothing. The HasValue test in
                    // the count above also makes the count 0 for answers given outside any
                    // subdivision.
                    if (item.SubdivisionResponseCount > 0)
                    {
                        percentSubdivision = Math.Round((double)countSubdivision / (double)item.SubdivisionResponseCount.Value * 100, 2);
                    }
                }
                else if (formField is CheckboxField)
                {
                    // department
                    countDepartment = items.Where(x => x.DepartmentId == item.DepartmentId && x.FieldId == formField.Id && x.AnswerBool == true).Count();
                    // The count above takes only ticked answers (AnswerBool true); the percent
                    // divides it by the same department response count used for drop-downs.
                    percentDepartment = Math.Round((double)countDepartment / (double)item.DepartmentResponseCount.Value * 100, 2);

                    // division
                    countDivision = items.Where(x => x.DivisionId == item.DivisionId && x.FieldId == formField.Id && x.AnswerBool == true).Count();
                    percentDivision = Math.Round((double)countDivision / (double)item.DivisionResponseCount.Value * 100, 2);

                    // subdivision
                    countSubdivision = items.Where(x => item.SubdivisionId.HasValue && x.SubdivisionId == item.SubdivisionId && x.FieldId == formField.Id && x.AnswerBool == true).Count();

                    if (item.SubdivisionResponseCount > 0)
                    {
                        percentSubdivision = Math.Round((double)countSubdivision / (double)item.SubdivisionResponseCount.Value * 100, 2);
                    }
                }

                ws.Cell("A" + currentRow).Value = questionText;
                ws.Cell("B" + currentRow).Value = item.AnswerString;
                ws.Cell("C" + currentRow).Value = item.DepartmentName;
                ws.Cell("D" + currentRow).Value = countDepartment;
                ws.Cell("E" + currentRow).Value = percentDepartment;
                ws.Cell("F" + currentRow).Value = item.DivisionName;
                ws.Cell("G" + currentRow).Value = countDivision;
                ws.Cell("H" + currentRow).Value = percentDivision;
                ws.Cell("I" + currentRow).Value = item.SubdivisionName;
                ws.Cell("J" + currentRow).Value = countSubdivision;
                ws.Cell("K" + currentRow).Value = percentSubdivision;
                ws.Cell("L" + currentRow).Value = item.UserDisplayName;
                ws.Cell("M" + currentRow).Value = item.UserLogin;
                ws.Cell("N" + currentRow).Value = item.UserEmail;

                if (showFreeText)
                {
                    // Strips paragraph tags so the cell reads as plain text; any other markup in
                    // the details is left as it is.
                    ws.Cell("O" + currentRow).Value = item.Details.Replace("<p>", "").Replace("</p>", "");
                }

                currentRow++;
            }

            // style header
            ws.Row(1).Style.Font.Bold = true;
            // Bold, grey header row; FreezeRows keeps it visible while scrolling, and
            // AdjustToContents sizes all columns up to O.
            ws.Row(1).Style.Fill.BackgroundColor = XLColor.LightGray;

            // freeze header
            ws.SheetView.FreezeRows(1);

            // fit
            ws.Columns("A", "O").AdjustToContents();

            Response.Clear();
            // Buffering holds the body until Flush, so the Content-Length header can still be
            // added after the workbook bytes are written.
            Response.Buffer = true;
            Response.ContentEncoding = Encoding.UTF8;
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AddHeader("Content-Disposition", "attachment; filename=Quantifiable-Questions-Report.xlsx");

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The whole .xlsx package is written into memory first so its length is known for
                // the header.
                wb.SaveAs(memoryStream);
                memoryStream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", memoryStream.Length.ToString());

                memoryStream.Close();
            }

            Response.Flush();
            // Response.End stops the page from rendering its normal HTML after the file.
            Response.End();
        }

        protected void btnExportCVs_Click(object sender, EventArgs e)
        {
            string[] ids = hfExportIds.Value.Split(',');
            List<int?> selectedIds = ids.Select(x => x.ToNullableInt()).ToList();

            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            // Only ids that appear among the report items for this user and scope are exported;
            // any other posted id is skipped.
            List<int?> allowedIds = plugin.GetQuantifiableQuestionsReportItems(currentUser, selectedDepartmentId.Value, selectedDivisionId, selectedSubdivisionId, excludeSecondary, selectedFormObjectIds).Select(x => x.ResponseId).ToList();

            Response.Clear();
            Response.Buffer = true;
            Response.ContentEncoding = Encoding.UTF8;
            Response.ContentType = "application/zip";
            Response.AddHeader("Content-Disposition", "attachment; filename=Workflow-Progress-Report-CVs.zip");

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(memoryStream))
                {
                    // SharpZipLib levels run from 0 (store only) to 9 (smallest); 3 favours speed
                    // over size.
                    zipOutputStream.SetLevel(3);

                    // Keeps the posted order and any repeats, so an id posted twice adds its CV
                    // twice.
                    foreach (int? responseId in selectedIds.Where(x => allowedIds.Contains(x)))
                    {
                        // Each selected response is loaded on its own to read its CV file.
                        ResponseRepository responseRepository = new ResponseRepository();
                        Response response = responseRepository.GetById(responseId.Value);

                        // Responses without a CV add no entry to the archive.
                        if (response.CvFile != null)
                        {
                            ZipEntry entry = new ZipEntry(response.CvFile.Filename);
                            // Each entry is stamped with the export time, not the time the file
                            // was uploaded.
                            entry.DateTime = DateTime.Now;

                            zipOutputStream.PutNextEntry(entry);
                            zipOutputStream.Write(response.CvFile.Data, 0, response.CvFile.Data.Length);
                            zipOutputStream.CloseEntry();
                        }

                        // With IsStreamOwner false, disposing the zip stream at the end of its
                        // using block finishes the archive but leaves memoryStream open, since it
                        // is still read below.
                        zipOutputStream.IsStreamOwner = false;
                    }
                }

                // The archive is complete here because disposing the zip stream wrote its closing
                // directory into memoryStream.
                memoryStream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", memoryStream.Length.ToString());

                memoryStream.Close();
            }

            Response.Flush();
            Response.End();
        }

        /// <summary>
        /// Fills the given table: for each selected form object a header row with the question text
        /// and select links, then one block of rows per field through PrintFieldRows. isExport only
        /// changes how the bar graph cell is drawn.
        /// </summary>
        private void RunReport(Table table, bool isExport)
        {
            DepartmentRepository departmentRepo = new DepartmentRepository();
            departments = departmentRepo.GetAll();

            EvaluationRepository evaluationRepo = new EvaluationRepository();
            Evaluation evaluation = evaluationRepo.GetById(evaluationId.Value);
            // Same filter as in btnExportExcel_Click, so questions appear in the evaluation's
            // order, not in query string order.
            List<FormObjectBase> formObjects = evaluation.FormObjects.Where(x => selectedFormObjectIds.Count(y => y == x.Id) > 0).ToList();

            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            List<QuantifiableQuestionsReportItem> items = plugin.GetQuantifiableQuestionsReportItems(currentUser, selectedDepartmentId.Value, selectedDivisionId, selectedSubdivisionId, excludeSecondary, selectedFormObjectIds);

            foreach (FormObjectBase formObject in formObjects)
            {
                TableRow questionHeaderRow = new TableRow();
                questionHeaderRow.CssClass = "questionText";
                questionHeaderRow.Attributes.Add("data-object-id", formObject.Id.ToString());

                Label questionTextLabel = new Label();
                questionTextLabel.Text = formObject.ObjectKey;

                Panel selectControlsPanel = new Panel();
                selectControlsPanel.CssClass = "select-controls";

                // These links have no URL and carry only text and CSS classes, so any effect they
                // have comes from client-side code matching those classes.
                HyperLink selectAllLink = new HyperLink();
                selectAllLink.Text = "Select All";
                selectAllLink.CssClass = "select-all";

                Label separator1 = new Label();
                separator1.Text = "|";
                separator1.CssClass = "separator";

                HyperLink selectChildrenLink = new HyperLink();
                selectChildrenLink.Text = "Select Children";
                selectChildrenLink.CssClass = "select-children";

                Label separator2 = new Label();
                separator2.Text = "|";
                separator2.CssClass = "separator";

                HyperLink deselectAllLink = new HyperLink();
                deselectAllLink.Text = "Deselect All";
                deselectAllLink.CssClass = "deselect-all";

                selectControlsPanel.Controls.Add(selectAllLink);
                selectControlsPanel.Controls.Add(separator1);
                selectControlsPanel.Controls.Add(selectChildrenLink);
                selectControlsPanel.Controls.Add(separator2);
                selectControlsPanel.Controls.Add(deselectAllLink);

                TableCell questionHeaderCell = new TableCell();
                // Seven columns match the seven cells built by GetTableHeaderRow and
                // GetTableDataRow.
                questionHeaderCell.ColumnSpan = 7;
                questionHeaderCell.Controls.Add(questionTextLabel);
                questionHeaderCell.Controls.Add(selectControlsPanel);

                questionHeaderRow.Cells.Add(questionHeaderCell);

                // The row is added before the label text gets its suffix below; this still works
                // because the label renders later with whatever Text it holds then.
                table.Rows.Add(questionHeaderRow);

                if (formObject is DropDownObject)
                {
                    DropDownObject dropDownObject = formObject as DropDownObject;
                    if (!string.IsNullOrEmpty(dropDownObject.Properties.LabelText))
                    {
                        questionTextLabel.Text += " - " + dropDownObject.Properties.LabelText;
                    }

                    PrintFieldRows(table, items, dropDownObject, dropDownObject.Field, isExport);
                }
                else if (formObject is CheckboxesObject)
                {
                    CheckboxesObject checkboxesObject = formObject as CheckboxesObject;
                    if (!string.IsNullOrEmpty(checkboxesObject.Properties.LabelText))
                    {
                        questionTextLabel.Text += " - " + checkboxesObject.Properties.LabelText;
                    }

                    // Each checkbox of the group gets its own block of rows under the shared
                    // question header.
                    foreach (CheckboxField checkboxField in checkboxesObject.Fields)
                    {
                        PrintFieldRows(table, items, checkboxesObject, checkboxField, isExport);
                    }
                }
                else if (formObject is CheckedParagraphObject)
                {
                    CheckedParagraphObject checkedParagraphObject = formObject as CheckedParagraphObject;
                    if (!string.IsNullOrEmpty(checkedParagraphObject.Properties.LabelText))
                    {
                        questionTextLabel.Text += " - " + checkedParagraphObject.Properties.LabelText;
                    }

                    PrintFieldRows(table, items, checkedParagraphObject, checkedParagraphObject.Checkbox, isExport);
                }
            }
        }

        /// <summary>
        /// Starts the tree at level 1 from the narrowest selected scope: a single subdivision, a
        /// division with its subdivisions, or a department with all its active divisions. With no
        /// scope id set, nothing is added.
        /// </summary>
        private void PrintFieldRows(Table table, List<QuantifiableQuestionsReportItem> items, FormObjectBase formObject, FormFieldBase formField, bool isExport)
        {
            if (selectedSubdivisionId != null)
            {
                // Looks up the chain through departments; each step reads through the result of
                // the one before, so the ids must match an existing department, division and
                // subdivision.
                Department department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                Division division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId);
                Subdivision subdivision = division.Subdivisions.FirstOrDefault(x => x.Id == selectedSubdivisionId);

                SubdivisionRows(table, items, formObject, formField, subdivision, isExport, 1);
            }
            else if (selectedDivisionId != null)
            {
                Department department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);
                Division division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId);

                DivisionRows(table, items, formObject, formField, division, isExport, 1);
            }
            else if (selectedDepartmentId != null)
            {
                Department department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId);

                DepartmentRows(table, items, formObject, formField, department, isExport, 1);
            }
        }

        /// <summary>
        /// Active divisions only, sorted by name, all at the same level; the department itself adds
        /// no rows.
        /// </summary>
        private void DepartmentRows(Table table, List<QuantifiableQuestionsReportItem> items, FormObjectBase formObject, FormFieldBase formField, Department department, bool isExport, int level)
        {
            foreach (Division division in department.Divisions.Where(x => x.Active).OrderBy(x => x.Name))
            {
                DivisionRows(table, items, formObject, formField, division, isExport, level);
            }
        }

        /// <summary>
        /// Adds the division's block at the given level, then a block for each active subdivision
        /// at level + 1, sorted by name.
        /// </summary>
        private void DivisionRows(Table table, List<QuantifiableQuestionsReportItem> items, FormObjectBase formObject, FormFieldBase formField, Division division, bool isExport, int level)
        {
            if (formField is DropDownField)
            {
                DropDownField dropDownField = formField as DropDownField;
                // In a division block the parent columns show figures for the whole department.
                table.Rows.Add(GetTableHeaderRow("Division", division.Department.Name, level));

                foreach (Choice choice in dropDownField.Choices)
                {
                    // Counts for this choice in the division and in its whole department.
                    int divisionCount = items.Where(x => x.DivisionId == division.Id && x.FieldId == formField.Id && x.AnswerString == choice.Text).Count();
                    double divisionPercent = 0;

                    int departmentCount = items.Where(x => x.DepartmentId == division.Department.Id && x.FieldId == formField.Id && x.AnswerString == choice.Text).Count();
                    double departmentPercent = 0;

                    // Response totals are read from any one item of this division and field; with
                    // no such item both percents stay 0. Example: 4 answers out of a
                    // DivisionResponseCount of 10 give 40.00%.
                    QuantifiableQuestionsReportItem item = items.FirstOrDefault(x => x.DivisionId == division.Id && x.FieldId == formField.Id);

                    if (item != null)
                    {
                        divisionPercent = Math.Round((double)divisionCount / (double)item.DivisionResponseCount.Value * 100, 2);
                        departmentPercent = Math.Round((double)departmentCount / (double)item.DepartmentResponseCount.Value * 100, 2);
                    }

                    table.Rows.Add(GetTableDataRow(division.Name, choice.Text, divisionCount, divisionPercent, departmentCount, departmentPercent, isExport));
                    // Each data row is followed by a hidden row of selection links and then its
                    // response rows.
                    table.Rows.Add(GetTableSelectRow());

                    // Only responses given directly to the division, with no subdivision, are
                    // listed here; subdivision responses appear under their own blocks.
                    List<QuantifiableQuestionsReportItem> choiceResponses = items.Where(x => x.DivisionId == division.Id && x.SubdivisionId == null && x.FieldId == formField.Id && x.AnswerString == choice.Text).ToList();

                    foreach (QuantifiableQuestionsReportItem response in choiceResponses)
                    {
                        table.Rows.Add(GetTableResponseRow(response.ResponseId, response.UserDisplayName, response.UserLogin, response.UserEmail, response.Details));
                    }
                }

                // One spacer after all choices of the field, not after each choice.
                table.Rows.Add(GetBlankRow());
            }
            else if (formField is CheckboxField)
            {
                CheckboxField checkboxField = formField as CheckboxField;
                table.Rows.Add(GetTableHeaderRow("Division", division.Department.Name, level));

                // A checkbox has a single data row whose answer text is the checkbox's label and
                // whose counts include ticked answers only.
                int divisionCount = items.Where(x => x.DivisionId == division.Id && x.FieldId == formField.Id && x.AnswerBool == true).Count();
                double divisionPercent = 0;

                int departmentCount = items.Where(x => x.DepartmentId == division.Department.Id && x.FieldId == formField.Id && x.AnswerBool == true).Count();
                double departmentPercent = 0;

                QuantifiableQuestionsReportItem item = items.FirstOrDefault(x => x.DivisionId == division.Id && x.FieldId == formField.Id);

                if (item != null)
                {
                    divisionPercent = Math.Round((double)divisionCount / (double)item.DivisionResponseCount.Value * 100, 2);
                    departmentPercent = Math.Round((double)departmentCount / (double)item.DepartmentResponseCount.Value * 100, 2);
                }

                table.Rows.Add(GetTableDataRow(division.Name, checkboxField.Properties.LabelText, divisionCount, divisionPercent, departmentCount, departmentPercent, isExport));
                table.Rows.Add(GetTableSelectRow());

                // Lists every direct division response for the field, ticked or not, while the
                // count above includes ticked ones only.
                List<QuantifiableQuestionsReportItem> choiceResponses = items.Where(x => x.DivisionId == division.Id && x.SubdivisionId == null && x.FieldId == formField.Id).ToList();

                foreach (QuantifiableQuestionsReportItem response in choiceResponses)
                {
                    table.Rows.Add(GetTableResponseRow(response.ResponseId, response.UserDisplayName, response.UserLogin, response.UserEmail, response.Details));
                }

                table.Rows.Add(GetBlankRow());
            }

            // Subdivision blocks follow the division block; an active subdivision with no
            // responses still gets a block with counts of 0.
            foreach (Subdivision subdivision in division.Subdivisions.Where(x => x.Active).OrderBy(x => x.Name))
            {
                SubdivisionRows(table, items, formObject, formField, subdivision, isExport, level + 1);
            }
        }

        /// <summary>
        /// Same layout as DivisionRows one level down: the unit is the subdivision, the parent
        /// columns show its division, and no further levels are added.
        /// </summary>
        private void SubdivisionRows(Table table, List<QuantifiableQuestionsReportItem> items, FormObjectBase formObject, FormFieldBase formField, Subdivision subdivision, bool isExport, int level)
        {
            if (formField is DropDownField)
            {
                DropDownField dropDownField = formField as DropDownField;
                table.Rows.Add(GetTableHeaderRow("Subdivision", subdivision.Division.Name, level));

                foreach (Choice choice in dropDownField.Choices)
                {
                    int unitCount = items.Where(x => x.SubdivisionId == subdivision.Id && x.FieldId == formField.Id && x.AnswerString == choice.Text).Count();
                    double unitPercent = 0;

                    int parentCount = items.Where(x => x.DivisionId == subdivision.Division.Id && x.FieldId == formField.Id && x.AnswerString == choice.Text).Count();
                    double parentPercent = 0;

                    QuantifiableQuestionsReportItem item = items.FirstOrDefault(x => x.SubdivisionId == subdivision.Id && x.FieldId == formField.Id);

                    if (item != null)
                    {
                        // The unit percent divides by the subdivision's response count and the
                        // parent percent by the division's, both read from one item of this
                        // subdivision and field.
                        unitPercent = Math.Round((double)unitCount / (double)item.SubdivisionResponseCount.Value * 100, 2);
                        parentPercent = Math.Round((double)parentCount / (double)item.DivisionResponseCount.Value * 100, 2);
                    }

                    table.Rows.Add(GetTableDataRow(subdivision.Name, choice.Text, unitCount, unitPercent, parentCount, parentPercent, isExport));
                    table.Rows.Add(GetTableSelectRow());

                    // Unlike a division block, every response in the subdivision for this choice
                    // is listed, as there is no lower level to hand them to.
                    List<QuantifiableQuestionsReportItem> choiceResponses = items.Where(x => x.SubdivisionId == subdivision.Id && x.FieldId == formField.Id && x.AnswerString == choice.Text).ToList();

                    foreach (QuantifiableQuestionsReportItem response in choiceResponses)
                    {
                        table.Rows.Add(GetTableResponseRow(response.ResponseId, response.UserDisplayName, response.UserLogin, response.UserEmail, response.Details));
                    }
                }

                table.Rows.Add(GetBlankRow());
            }
            else if (formField is CheckboxField)
            {
                CheckboxField checkboxField = formField as CheckboxField;
                table.Rows.Add(GetTableHeaderRow("Subdivision", subdivision.Division.Name, level));

                int unitCount = items.Where(x => x.SubdivisionId == subdivision.Id && x.FieldId == formField.Id && x.AnswerBool == true).Count();
                double unitPercent = 0;

                int parentCount = items.Where(x => x.DivisionId == subdivision.Division.Id && x.FieldId == formField.Id && x.AnswerBool == true).Count();
                double parentPercent = 0;

                QuantifiableQuestionsReportItem item = items.FirstOrDefault(x => x.SubdivisionId == subdivision.Id && x.FieldId == formField.Id);

                if (item != null)
                {
                    unitPercent = Math.Round((double)unitCount / (double)item.SubdivisionResponseCount.Value * 100, 2);
                    parentPercent = Math.Round((double)parentCount / (double)item.DivisionResponseCount.Value * 100, 2);
                }

                table.Rows.Add(GetTableDataRow(subdivision.Name, checkboxField.Properties.LabelText, unitCount, unitPercent, parentCount, parentPercent, isExport));
                table.Rows.Add(GetTableSelectRow());

                // Every response in the subdivision for this field is listed, ticked or not.
                List<QuantifiableQuestionsReportItem> choiceResponses = items.Where(x => x.SubdivisionId == subdivision.Id && x.FieldId == formField.Id).ToList();

                foreach (QuantifiableQuestionsReportItem response in choiceResponses)
                {
                    table.Rows.Add(GetTableResponseRow(response.ResponseId, response.UserDisplayName, response.UserLogin, response.UserEmail, response.Details));
                }

                table.Rows.Add(GetBlankRow());
            }
        }

        /// <summary>
        /// The seven header cells line up with the seven cells of GetTableDataRow. The row class
        /// level1 or level2 marks depth, and parentName fills the last two headers, giving for
        /// example a department name followed by # and then %.
        /// </summary>
        private TableRow GetTableHeaderRow(string unitText, string parentName, int level)
        {
            TableRow row = new TableRow();
            row.CssClass = "level" + level.ToString();

            TableHeaderCell unitHeaderCell = new TableHeaderCell();
            unitHeaderCell.Text = unitText;
            row.Cells.Add(unitHeaderCell);

            TableHeaderCell answerHeaderCell = new TableHeaderCell();
            answerHeaderCell.Text = "Answer";
            row.Cells.Add(answerHeaderCell);

            TableHeaderCell countHeaderCell = new TableHeaderCell();
            countHeaderCell.Text = "#";
            row.Cells.Add(countHeaderCell);

            TableHeaderCell percentHeaderCell = new TableHeaderCell();
            percentHeaderCell.Text = "%";
            row.Cells.Add(percentHeaderCell);

            TableHeaderCell graphHeaderCell = new TableHeaderCell();
            graphHeaderCell.Text = "Bar Graph";
            row.Cells.Add(graphHeaderCell);

            TableHeaderCell parentCountHeaderCell = new TableHeaderCell();
            parentCountHeaderCell.Text = parentName + " #";
            row.Cells.Add(parentCountHeaderCell);

            TableHeaderCell parentPercentHeaderCell = new TableHeaderCell();
            parentPercentHeaderCell.Text = parentName + " %";
            row.Cells.Add(parentPercentHeaderCell);

            return row;
        }

        /// <summary>
        /// Inline colours for a header cell: a dark purple look at level 1 and grey at any deeper
        /// level.
        /// </summary>
        private void AddHeaderRowStyles(TableHeaderCell cell, int level)
        {
            cell.Style.Add("padding", "6px 8px 6px 8px");

            if (level == 1)
            {
                cell.Style.Add("background-color", "#290072");
                cell.Style.Add("border-top", "solid 1px #4200BB");
                cell.Style.Add("border-bottom", "solid 1px #180046");
            }
            else
            {
                cell.Style.Add("background-color", "#777777");
                cell.Style.Add("border-top", "solid 1px #999999");
                cell.Style.Add("border-bottom", "solid 1px #515151");
            }

            cell.Style.Add("color", "#fff");
            cell.Style.Add("text-align", "left");
            cell.Style.Add("font-weight", "bold");
        }

        /// <summary>
        /// The unit cell holds a checkbox labelled with the unit name; both percents show two
        /// decimals, so 25 becomes 25.00%.
        /// </summary>
        private TableRow GetTableDataRow(string unitName, string valueText, int unitCount, double unitPercent, int parentCount, double parentPercent, bool isExport)
        {
            TableRow row = new TableRow();
            row.CssClass = "answer";

            TableCell unitCell = new TableCell();
            AddDataRowStyles(unitCell);
            CheckBox checkBox = new CheckBox();
            checkBox.Text = unitName;
            unitCell.Controls.Add(checkBox);
            row.Cells.Add(unitCell);

            TableCell valueCell = new TableCell();
            AddDataRowStyles(valueCell);
            valueCell.Text = valueText;
            row.Cells.Add(valueCell);

            TableCell countCell = new TableCell();
            AddDataRowStyles(countCell);
            countCell.Text = unitCount.ToString();
            row.Cells.Add(countCell);

            TableCell percentCell = new TableCell();
            AddDataRowStyles(percentCell);
            percentCell.Text = string.Format("{0:0.00}%", unitPercent);
            row.Cells.Add(percentCell);

            TableCell graphCell = new TableCell();
            AddDataRowStyles(graphCell);
            graphCell.Style.Add("font-family", "Niagara Solid");

            // Convert.ToInt32 rounds to the nearest whole number with halves going to the even
            // one, so 37.5 gives 38 pipe characters in the export and 42.5 gives 42.
            if (isExport)
            {
                var value = Convert.ToInt32(unitPercent);

                for (int i = 0; i < value; i++)
                {
                    graphCell.Text += "|";
                }
            }
            else
            {
                Literal graphLiteral = new Literal();
                // On screen the bar is one pixel wide per percent point, so a 100% answer is a
                // 100px span.
                graphLiteral.Text = string.Format("<span style=\"display: inline-block; width: {0}px; height: 10px; background-color: #002E5A;\"></span>", Convert.ToInt32(unitPercent));
                graphCell.Controls.Add(graphLiteral);
            }

            row.Cells.Add(graphCell);

            TableCell parentCountCell = new TableCell();
            AddDataRowStyles(parentCountCell);
            parentCountCell.Text = parentCount.ToString();
            row.Cells.Add(parentCountCell);

            TableCell parentPercentCell = new TableCell();
            AddDataRowStyles(parentPercentCell);
            parentPercentCell.Text = string.Format("{0:0.00}%", parentPercent);
            row.Cells.Add(parentPercentCell);

            return row;
        }

        /// <summary>
        /// Hidden by an inline display:none; it holds the Select Children and Deselect All links
        /// under a data row, without the Select All link of the question header.
        /// </summary>
        private TableRow GetTableSelectRow()
        {
            TableRow row = new TableRow();
            row.CssClass = "select";
            row.Style.Add(HtmlTextWriterStyle.Display, "none");

            Panel selectControlsPanel = new Panel();
            selectControlsPanel.CssClass = "select-controls";

            HyperLink selectChildrenLink = new HyperLink();
            selectChildrenLink.Text = "Select Children";
            selectChildrenLink.CssClass = "select-children";

            Label separator2 = new Label();
            separator2.Text = "|";
            separator2.CssClass = "separator";

            HyperLink deselectAllLink = new HyperLink();
            deselectAllLink.Text = "Deselect All";
            deselectAllLink.CssClass = "deselect-all";

            selectControlsPanel.Controls.Add(selectChildrenLink);
            selectControlsPanel.Controls.Add(separator2);
            selectControlsPanel.Controls.Add(deselectAllLink);

            TableCell cell = new TableCell();
            cell.ColumnSpan = 7;
            cell.Controls.Add(selectControlsPanel);

            row.Cells.Add(cell);

            return row;
        }

        /// <summary>
        /// Hidden row for one response, carrying its id and email as data attributes; a null id
        /// gives an empty data-id, because ToString on an empty Nullable returns an empty string.
        /// The checkbox label reads as the display name followed by the login in brackets.
        /// </summary>
        private TableRow GetTableResponseRow(int? responseId, string userDisplayName, string userLogin, string userEmail, string details)
        {
            TableRow row = new TableRow();
            row.CssClass = "response";
            row.Attributes.Add("data-type", "response");
            row.Attributes.Add("data-id", responseId.ToString());
            row.Attributes.Add("data-email", userEmail);
            row.Style.Add(HtmlTextWriterStyle.Display, "none");

            TableCell cell = new TableCell();
            cell.ColumnSpan = 7;

            CheckBox checkBox = new CheckBox();
            checkBox.Text = string.Format("{0} ({1})", userDisplayName, userLogin);
            cell.Controls.Add(checkBox);

            // The details text is added only when showFreeText is set, matching the optional
            // column in the Excel export.
            if (showFreeText)
            {
                Label detailsText = new Label();
                detailsText.CssClass = "details-text";
                detailsText.Text = details;
                cell.Controls.Add(detailsText);
            }

            row.Cells.Add(cell);

            return row;
        }

        /// <summary>
        /// Styles are set inline rather than by class, so they stay with the cells when
        /// lbExport_Click renders a table on its own.
        /// </summary>
        private void AddDataRowStyles(TableCell cell)
        {
            cell.Style.Add("width", "100%");
            cell.Style.Add("padding", "6px 8px 6px 8px");
            cell.Style.Add("border-bottom", "solid 1px #dadada");
            cell.Style.Add("border-top", "solid 1px #f1f1f1");
            cell.Style.Add("background-color", "#eaeaea");
            cell.Style.Add("text-align", "left");
        }

        /// <summary>
        /// A 10px spacer spanning all seven columns, added after each field block.
        /// </summary>
        private TableRow GetBlankRow()
        {
            TableRow row = new TableRow();

            TableCell cell = new TableCell();
            cell.Style.Add("height", "10px");
            cell.ColumnSpan = 7;

            row.Cells.Add(cell);

            return row;
        }
    }
}
