/*
 * Streams an Excel workbook of users to the browser as a download. OnInit reads up to three
 * optional unit filters from the query string into fields. OnLoad passes those filters to the user
 * repository, writes one header row and then one row per user into a single worksheet, styles the
 * header, and sends the workbook bytes as the response. UnitName reads the same fields to name the
 * downloaded file, so OnInit must have run before either method uses them.
 */
using System;
using System.IO;
using System.Web.UI;
using ClosedXML.Excel;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Admin.Users
{
    public class Export : Page
    {
        /// <summary>
        /// Each filter stays null unless its query-string parameter is present and non-empty.
        /// </summary>
        private int? _departmentId;
        private int? _divisionId;
        private int? _subdivisionId;

        protected override void OnInit(EventArgs e)
        {
            if (Request.QueryString["departmentId"].IsNotNullOrEmpty())
                _departmentId = Request.QueryString["departmentId"].ToNullableInt();

            if (Request.QueryString["divisionId"].IsNotNullOrEmpty())
                _divisionId = Request.QueryString["divisionId"].ToNullableInt();
            if (Request.QueryString["subdivisionId"].IsNotNullOrEmpty())
                _subdivisionId = Request.QueryString["subdivisionId"].ToNullableInt();
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            var userRepository = new UserRepository();
            var users = userRepository.GetAll(_departmentId, _divisionId, _subdivisionId, null);

            var excelFile = new XLWorkbook();
            var worksheet = excelFile.Worksheets.Add("Users");

            worksheet.Cell("A1").Value = "Last Name";
            worksheet.Cell("B1").Value = "First Name";
            worksheet.Cell("C1").Value = "Username";
            worksheet.Cell("D1").Value = "Email";
            worksheet.Cell("E1").Value = "Hospital Title";
            worksheet.Cell("F1").Value = "Hospital Effective Date";
            worksheet.Cell("G1").Value = "Med School Title";
            worksheet.Cell("H1").Value = "Med School Effective Date";

            // Row 1 holds the headers, so data starts at row 2: the first user fills A2 to H2 and
            // the second fills A3 to H3.
            var rowNumber = 2;
            foreach (User user in users)
            {
                worksheet.Cell("A" + rowNumber).Value = user.LastName;
                worksheet.Cell("B" + rowNumber).Value = user.FirstName;
                worksheet.Cell("C" + rowNumber).Value = user.Login;
                worksheet.Cell("D" + rowNumber).Value = user.Email;
                worksheet.Cell("E" + rowNumber).Value = user.FullHospitalTitle;
                worksheet.Cell("F" + rowNumber).Value = user.HospitalEffectiveDate;
                worksheet.Cell("G" + rowNumber).Value = user.FullMedicalSchoolTitle;
                worksheet.Cell("H" + rowNumber).Value = user.MedicalSchoolEffectiveDate;
                rowNumber++;

            }

            //Style the heading row of the worksheet
            worksheet.Row(1).Style.Font.Bold = true;
            worksheet.Row(1).Style.Fill.BackgroundColor = XLColor.LightGray;
            worksheet.SheetView.FreezeRows(1);
            // Widths are fitted after all rows are written, so they take in the longest value in
            // each column.
            worksheet.Columns("A", "H").AdjustToContents();

            Response.Clear();
            // Buffering holds the output in memory, which lets the Content-Length header be added
            // after the workbook bytes are written to the output stream.
            Response.Buffer = true;
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // The file name comes from UnitName: a department named Surgery gives Surgery.xlsx,
            // and no filter gives All.xlsx.
            Response.AddHeader("Content-Disposition", "attachment; filename=" + UnitName() + ".xlsx");

            using (var myMemoryStream = new MemoryStream())
            {
                // The workbook is saved to memory first so that its full length is known for
                // Content-Length.
                excelFile.SaveAs(myMemoryStream);
                myMemoryStream.WriteTo(Response.OutputStream);
                Response.AddHeader("Content-Length", myMemoryStream.Length.ToString());
                myMemoryStream.Close();
            }
            Response.Flush();
            Response.End();
            base.OnLoad(e);
        }

        /// <summary>
        /// Takes the name from the first filter that is set, checking department, then division,
        /// then subdivision. With departmentId=3 and divisionId=5, department 3's name is used and
        /// the division is never looked up. Returns All when no filter is set.
        /// </summary>
        protected string UnitName()
        {
            if (_departmentId != null)
            {
                var departmentRepository = new DepartmentRepository();
                var department = departmentRepository.GetById((int)_departmentId);
                return department.Name;
            }
            if (_divisionId != null)
            {
                var divisionRepository = new DivisionRespository();
                var division = divisionRepository.GetById((int)_divisionId);
                return division.Name;
            }
            if (_subdivisionId != null)
            {
                var subdivisionRepository = new SubdivisionRespository();
                var subdivison = subdivisionRepository.GetById((int)_subdivisionId);
                return subdivison.Name;
            }

            return "All";
        }
    }
}
