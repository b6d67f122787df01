/*
 * Answers a GET request with a JSON array of applicants whose first or last name, or the alternate
 * form of either, starts with the given text. It reads the "first" and "last" query-string values
 * and builds the WHERE clause from whichever are non-empty. It runs the query on the connection
 * string from the CAPSConnectionString app setting, maps each row to a small Applicant record, and
 * writes the serialized list to the response.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;
using Newtonsoft.Json;

namespace SelfEvaluation.Services
{
    public partial class SearchCAPS : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ArrayList cAdmissionsApplicants = new ArrayList();

            string firstName = Request.QueryString.Get("first");
            string lastName = Request.QueryString.Get("last");

            // The date of birth is converted with SQL Server style 101, so it comes back as
            // mm/dd/yyyy text in the "birth" column.
            string commandText = "SELECT ap.*,convert(varchar,ap.dob,101) as birth FROM Applicants ap WHERE ";

            string whereAppend = "";

            // Each name matches as a prefix: the parameter is joined with '%' in SQL, so "Sm"
            // matches "Smith".
            if(firstName.Length>0){
                commandText = commandText + "(FirstName like @firstName + '%' OR FirstName_other like @firstName + '%')";
                whereAppend = "AND";
            }

            if (lastName.Length > 0)
            {
                commandText = commandText + whereAppend + " (LastName like @lastName + '%' OR LastName_other like @lastName + '%')";
            }

            // With both names empty, "1=1" completes the dangling WHERE, so every applicant is
            // returned in name order.
            if (firstName.Length == 0 && lastName.Length == 0)
            {
                commandText = commandText + "1=1";
            }

            commandText = commandText + " ORDER BY LastName, FirstName, MiddleName ";

            SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings.Get("CAPSConnectionString"));
            con.Open();
            SqlCommand cmd = new SqlCommand(commandText, con);
            // Both parameters are always added, even when the built SQL does not use one of them.
            cmd.Parameters.AddWithValue("@firstName", firstName);
            cmd.Parameters.AddWithValue("@lastName", lastName);
            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                Applicant cApplicant = new Applicant();
                cApplicant.DOB = reader["birth"].ToString();
                cApplicant.FirstName = reader["FirstName"].ToString();
                cApplicant.LastName = reader["LastName"].ToString();
                cApplicant.MiddleName = reader["MiddleName"].ToString();
                cApplicant.ApplicantID = reader["ApplicantID"].ToString();

                cAdmissionsApplicants.Add(cApplicant);
            }

            reader.Close();
            con.Close();

            // The array is written straight to the response body, one object per matched row in
            // the query's order.
            Response.Write(JsonConvert.SerializeObject(cAdmissionsApplicants));

        }

        public class Applicant
        {
            public string FirstName;
            public string MiddleName;
            public string LastName;
            public string DOB;
            public string ApplicantID;
        }
    }
}
