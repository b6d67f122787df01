/*
 * Lets an administrator settle faculty clinical-division assignments. On postback it writes each
 * chosen division or research-only flag into the users and user_clinical_divisions tables, then
 * rebuilds an HTML table of faculty whose division records still disagree. One SqlConnection is
 * opened at the start, shared by the update commands and the report reader, and closed at the end.
 * The updates run before the report query and mark rows COMPLETE with a fresh LAST_CHANGE, so
 * users saved in this request drop out of the table returned with it. Each choice cell calls
 * setchoice with a row number, column number, user id and division id.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Net.Mail;



using SelfEvaluation.Admin;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Admin.Reports
{
    public class ClinicalDivisionDashboard : System.Web.UI.Page
    {
        protected HyperLink hlReturnLink;

        protected Label lblResults;

        /// <summary>
        /// Read on postback as '|'-separated entries of the form userId,divisionId, where a
        /// negative division id means research only.
        /// </summary>
        protected HiddenField hidChoices;
        /// <summary>
        /// Receives the final row counter, which is one more than the number of rows listed.
        /// </summary>
        protected HiddenField hidCount;

        protected void Page_Load(object sender, EventArgs e)
        {

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ToString());
            conn.Open();

            // POSTBACK code
            if (this.Page.IsPostBack)
            {
                if (hidChoices.Value.Length > 0)
                {
                    // For example "12,3|15,-1|" splits into "12,3", "15,-1" and "": user 12 gets
                    // division 3, user 15 becomes research only, and the empty last entry is
                    // skipped below.
                    string[] choiceRows = hidChoices.Value.Split('|');

                    for (int i = 0; i < choiceRows.Length; i++)
                    {
                        if (choiceRows[i].Length > 0 && choiceRows[i].Contains(","))
                        {
                        string[] column = choiceRows[i].Split(',');

                        // column[0] is the user id and column[1] the division id; non-numeric text
                        // throws FormatException, and entries already processed stay written.
                        int dIndex = Convert.ToInt32(column[1]);

                        string sqlq = "UPDATE users SET ";
                        // A negative id clears the division and flags the user research only,
                        // which also keeps them out of the report query.
                        if (dIndex < 0) sqlq += " clinicaldivisionid=NULL, researchonly=1 ";
                        else sqlq += " clinicaldivisionid=@divisionId";
                        sqlq += " WHERE id=@userId";

                        // This one command runs both updates, so the parameters bound here also
                        // serve the second statement.
                        SqlCommand sqlcu = new SqlCommand(sqlq, conn);
                        sqlcu.Parameters.Add("@divisionId", SqlDbType.Int).Value = dIndex;
                        sqlcu.Parameters.Add("@userId", SqlDbType.Int).Value = Convert.ToInt32(column[0]);
                        sqlcu.ExecuteNonQuery();

                        string sqlu = "UPDATE user_clinical_divisions SET ";
                        if (dIndex < 0) sqlu += " SELFEVAL_VERSION='', ";
                        else sqlu += " SELFEVAL_VERSION=(select name FROM divisions WHERE id=@divisionId), ";
                        // Setting COMPLETE with the current time keeps the user off the report for
                        // 365 days unless the status returns to PENDING.
                        sqlu += " status='COMPLETE', LAST_CHANGE=getdate() ";
                        sqlu += " WHERE userid=@userId";

                        sqlcu.CommandText = sqlu;
                        sqlcu.ExecuteNonQuery();

                        sqlcu.Dispose();
                        }
                    }
                }

            }

            // END postback code, show RESULTS:

            string sql = "SELECT u.*, u.id as tuserid,d.*, d_facr.id as facrid, d_caps.id as capsid, d_mdstaff.id as mdstaffid ";
            sql += " FROM users u, user_clinical_divisions d ";
            sql += " LEFT OUTER JOIN divisions d_facr ON d.selfeval_version=d_facr.name ";
            sql += " LEFT OUTER JOIN divisions d_caps ON d.caps_version=d_caps.name ";
            sql += " LEFT OUTER JOIN divisions d_mdstaff ON d.mdstaff_version=d_mdstaff.name ";
            sql += " WHERE u.usertype='Faculty' AND (u.researchonly IS NULL OR u.researchonly=0) AND u.id=d.userid ";
            sql += " AND u.EvaluationRequired='Yes' ";
            // getdate()-365 subtracts 365 days from the current datetime.
            sql += " AND (d.status='PENDING' OR d.LAST_CHANGE < getdate()-365) ";
            // For example selfeval 'A' with caps 'B' is listed, while selfeval 'A' with caps 'A'
            // and an empty mdstaff is not.
            sql += " AND ((d.selfeval_version != d.caps_version AND len(d.caps_version) > 0) OR ";
            sql += "      (d.selfeval_version != d.mdstaff_version AND len(d.mdstaff_version) > 0)) ";
            sql += " ORDER BY u.lastname, u.firstname ";

            lblResults.Text = "<table id=\"report-results\" class=\"reportList\" style=\"margin-top: 5px;\">";
            lblResults.Text += " <tr class=\"level1\">";
            lblResults.Text += " <th>Name</th>";
            lblResults.Text += " <th>FACR</th>";
            lblResults.Text += " <th>CAPS</th>";
            lblResults.Text += " <th>MDSTAFF</th>";
            lblResults.Text += " <th>RESEARCH ONLY</th>";
            lblResults.Text += " </tr>";

            SqlCommand sqlc = new SqlCommand(sql, conn);
            SqlDataReader sqldr = sqlc.ExecuteReader();

            // Rows are numbered from 1, so the first cell ids are td_1_1 to td_1_4.
            int rows = 1;
            while (sqldr.Read())
            {
                lblResults.Text += "<tr class=\"answer division\">";
                lblResults.Text += "<td class=\"resultcell\">" + HttpUtility.HtmlEncode(sqldr["lastname"].ToString()) + ", " + HttpUtility.HtmlEncode(sqldr["firstname"].ToString()) + "</td>";

                // Cell id td_{row}_{column} and the setchoice arguments tie the cell to its row,
                // column, user id and the division id found by the matching join.
                lblResults.Text += "<td id=\"td_" + rows.ToString() + "_1\" class=\"resultcell selectoption\" onclick=\"setchoice(" + rows.ToString() + ",1," + sqldr["tuserid"].ToString()+","+sqldr["facrid"].ToString()+");\">" + HttpUtility.HtmlEncode(sqldr["selfeval_version"].ToString()) + "</td>";
                lblResults.Text += "<td id=\"td_" + rows.ToString() + "_2\" class=\"resultcell selectoption\" onclick=\"setchoice(" + rows.ToString() + ",2," + sqldr["tuserid"].ToString()+","+sqldr["capsid"].ToString()+");\">" + HttpUtility.HtmlEncode(sqldr["caps_version"].ToString()) + "</td>";
                lblResults.Text += "<td id=\"td_" + rows.ToString() + "_3\" class=\"resultcell selectoption\" onclick=\"setchoice(" + rows.ToString() + ",3," + sqldr["tuserid"].ToString()+","+sqldr["mdstaffid"].ToString()+");\">" + HttpUtility.HtmlEncode(sqldr["mdstaff_version"].ToString()) + "</td>";

                // The -1 division id matches the negative branch that the postback handler treats
                // as research only.
                lblResults.Text += "<td id=\"td_" + rows.ToString() + "_4\" class=\"resultcell selectoption\" onclick=\"setchoice(" + rows.ToString() + ",4," + sqldr["tuserid"].ToString()+",-1);\">Research Only</td>";

                lblResults.Text += "</tr>";
                rows++;
            }

            sqldr.Close();
            sqlc.Dispose();

            lblResults.Text += "</table>";

            // With three result rows, rows ends at 4 and hidCount holds "4".
            hidCount.Value = rows.ToString();


            conn.Close();



        }
    }
}
