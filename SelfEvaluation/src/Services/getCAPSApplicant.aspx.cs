/*
 * Returns one applicant as JSON, looked up by the "applicantid" query-string value. The first
 * query fills the name, birth date, id, ELNORA and email fields from the Applicants table. The
 * second query, on the same open connection, looks for the most recent request that has an
 * approved hmsprocessing row and a COMPLETE finalprocessing row. From that request it derives the
 * hospital and med school titles. Fields for which no row is found stay null in the output.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;

namespace SelfEvaluation.Services
{
    public partial class getCAPSApplicant : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Created before either query runs, so an unknown id still produces an object, with
            // all fields null.
            Applicant cApplicant = new Applicant();

            string appidRequest = Request.QueryString.Get("applicantid");

            string commandText = "SELECT ap.*,convert(varchar,ap.dob,101) as birth FROM Applicants ap WHERE ap.applicantid=@applicantId";

            SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings.Get("CAPSConnectionString"));
            con.Open();
            SqlCommand cmd = new SqlCommand(commandText, con);
            // A missing query-string value is sent as DBNull.Value, so the comparison matches no
            // row instead of failing to bind.
            cmd.Parameters.AddWithValue("@applicantId", (object)appidRequest ?? DBNull.Value);
            SqlDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                cApplicant.DOB = reader["birth"].ToString();
                cApplicant.FirstName = reader["FirstName"].ToString();
                cApplicant.LastName = reader["LastName"].ToString();
                cApplicant.MiddleName = reader["MiddleName"].ToString();
                cApplicant.ApplicantID = reader["ApplicantID"].ToString();
                cApplicant.ELNORA = reader["ELNORA"].ToString();
                cApplicant.EmailAddress = reader["EmailAddress"].ToString();

            }
            // The first reader is closed before the next command runs on the same connection,
            // because that connection can have only one open reader at a time.
            reader.Close();


            //grab a bunch of other items
            commandText = "SELECT ap.*,convert(varchar,ap.dob,101) as birth,r.*,torrelio.* FROM Applicants ap, Requests r, hmsprocessing torrelio, finalprocessing fp WHERE ap.applicantid=r.applicantid AND r.requestid=torrelio.requestid and r.requestid=fp.requestid and torrelio.hmsstatus='Approved' AND fp.fpstatus='COMPLETE' AND ap.applicantid=@applicantId ORDER BY r.requestdate desc";
            // Joins the applicant to requests with an Approved hmsstatus and a COMPLETE fpstatus,
            // newest requestdate first.
            cmd = new SqlCommand(commandText, con);
            cmd.Parameters.AddWithValue("@applicantId", (object)appidRequest ?? DBNull.Value);
            reader = cmd.ExecuteReader();

            // Only the first row, the latest qualifying request, is used.
            if (reader.Read())
            {
            
                    // A requested title wins over the current one, and a non-empty type is put in
                    // front with a space. For example, type "Assistant" and title "Professor" give
                    // "Assistant Professor".
                    if (reader["RequestedGALROVIATitle"].ToString().Length > 0)
                    {
                        if (reader["RequestGALROVIATitleType"].ToString().Length > 0)
                            cApplicant.HospitalTitle = reader["RequestGALROVIATitleType"].ToString() + " " + reader["RequestedGALROVIATitle"].ToString();
                        else
                            cApplicant.HospitalTitle = reader["RequestedGALROVIATitle"].ToString();
                    }
                    else if (reader["CurrentGALROVIATitle"].ToString().Length > 0)
                    {
                        if (reader["CurrentGALROVIATitleType"].ToString().Length > 0)
                            cApplicant.HospitalTitle = reader["CurrentGALROVIATitleType"].ToString() + " " + reader["CurrentGALROVIATitle"].ToString();
                        else
                            cApplicant.HospitalTitle = reader["CurrentGALROVIATitle"].ToString();
                    }

                    // Taken from the same latest request regardless of which hospital title branch
                    // applied.
                    cApplicant.MedSchoolTitle = reader["ApprovedTORRELIOTitle"].ToString();
            }

            reader.Close();
            con.Close();

            // Written as a single JSON object, not an array.
            Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(cApplicant));
        }

        public class Applicant
        {
            public string FirstName;
            public string MiddleName;
            public string LastName;
            public string DOB;
            public string ApplicantID;
            public string ELNORA;
            public string EmailAddress;
            public string HospitalTitle;
            public string MedSchoolTitle;
        }
    }
}
