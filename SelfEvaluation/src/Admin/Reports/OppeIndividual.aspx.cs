/*
 * Builds an administrator-only report of one user's Oppe responses for a chosen year. OnPreInit
 * sends visitors with no session user to the login page and non-administrators to the admin home.
 * On the first request OnInit fills the year list from the administration plugin and the user list
 * from the repository; on postback it reads both choices straight from the posted form into
 * fields. The run button's handler passes those fields and the current user to the plugin, then
 * appends one block of label/value rows per response type to the table.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Admin.Reports
{
    public partial class OppeIndividual : System.Web.UI.Page
    {
        #region fields

        /// <summary>
        /// Set in OnPreInit from the session, then passed to the plugin and used to decide which
        /// users appear in the user list.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Filled only on postback, from the posted year drop-down value, and stays null on the
        /// first request.
        /// </summary>
        private int? selectedYear = null;
        /// <summary>
        /// Filled the same way from the user drop-down; the posted value is a user Id because
        /// PopulateUserList stores Id strings as item values.
        /// </summary>
        private int? selectedUserId = null;

        #endregion

        protected override void OnPreInit(EventArgs e)
        {
            this.currentUser = UserSession.Current.LoginUser;
            if (this.currentUser == null)
            {
                // Response.Redirect without an endResponse argument ends the request, so a visitor
                // with no session user never reaches the role check below. The current path and
                // query are passed along as the redirect target.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
            // Allow only admins to see this page
            if (this.currentUser.UserType != "System Administrator" && this.currentUser.UserType != "Faculty Administrator")
            {
                // Only the two administrator types named above stay on the page. PopulateUserList
                // depends on this, because any other type would get an empty list.
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // Values are read from Request.Form by UniqueID because posted data has not yet
                // been loaded into the drop-downs during Init.
                this.selectedYear = FormValue.ToNullableInt(Request.Form, this.ddlYear.UniqueID);
                this.selectedUserId = FormValue.ToNullableInt(Request.Form, this.ddlUser.UniqueID);
            }
            else
            {
                // The lists are built only for the first request, not on postback.
                this.PopulateYearList();
                this.PopulateUserList();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
            // Uses the fields read in OnInit, so this handler needs a postback in which both
            // drop-downs posted a numeric value.
            List<OppeIndividualReportItem> reportData = plugin.GetOppeIndividualReportItems(this.currentUser,
                this.selectedYear.Value, this.selectedUserId.Value);

            // Only the first item whose ResponseType is exactly "Primary" is shown. Further
            // Primary items and items of any other type are ignored, and a missing type adds no
            // rows.
            OppeIndividualReportItem primary = reportData.FirstOrDefault(x => x.ResponseType == "Primary");
            if (primary != null)
            {
                this.tblResponseCounts.Rows.Add(this.GetNewRow("level1", "Primary"));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Meeting Date", primary.MeetingDate));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Has Clinical Credentials", primary.OppeClinicalCredentials));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Clinical Quality Assessed", primary.OppeQualityAssessed));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Quality Issues Discussed", primary.OppeIssuesDiscussed));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Comments", primary.OppeComments));
            }

            // Same six-row block for the first "Secondary" item, appended after the Primary block.
            OppeIndividualReportItem secondary = reportData.FirstOrDefault(x => x.ResponseType == "Secondary");
            if (secondary != null)
            {
                this.tblResponseCounts.Rows.Add(this.GetNewRow("level1", "Secondary"));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Meeting Date", secondary.MeetingDate));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Has Clinical Credentials", secondary.OppeClinicalCredentials));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Clinical Quality Assessed", secondary.OppeQualityAssessed));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Quality Issues Discussed", secondary.OppeIssuesDiscussed));
                this.tblResponseCounts.Rows.Add(this.GetValueRow("level2", "Comments", secondary.OppeComments));
            }
        }

        /// <summary>
        /// Builds a section heading row with the name in the first cell and an empty second cell of
        /// class "count", so heading rows have the same two cells as value rows.
        /// </summary>
        private TableRow GetNewRow(string cssClass, string name)
        {
            TableRow row = new TableRow();
            row.CssClass = cssClass;
            TableCell cell1 = new TableCell();
            cell1.Text = name;
            row.Cells.Add(cell1);
            TableCell cell2 = new TableCell();
            cell2.CssClass = "count";
            row.Cells.Add(cell2);
            return row;
        }

        /// <summary>
        /// Null leaves the value cell empty; true and false show as "Yes" and "No".
        /// </summary>
        private TableRow GetValueRow(string cssClass, string label, bool? value)
        {
            TableRow row = new TableRow();
            row.CssClass = cssClass;
            TableCell cell1 = new TableCell();
            cell1.Text = label;
            row.Cells.Add(cell1);
            TableCell cell2 = new TableCell();
            if (value != null)
                cell2.Text = value.Value ? "Yes" : "No";
            row.Cells.Add(cell2);
            return row;
        }

        /// <summary>
        /// Null leaves the cell empty; otherwise the date is written month first, e.g. 5 March 2021
        /// becomes "03/05/2021", with '/' taking the current culture's date separator.
        /// </summary>
        private TableRow GetValueRow(string cssClass, string label, DateTime? value)
        {
            TableRow row = new TableRow();
            row.CssClass = cssClass;
            TableCell cell1 = new TableCell();
            cell1.Text = label;
            row.Cells.Add(cell1);
            TableCell cell2 = new TableCell();
            if (value != null)
                cell2.Text = value.Value.ToString("MM/dd/yyyy");
            row.Cells.Add(cell2);
            return row;
        }

        /// <summary>
        /// Free text such as comments is HTML-encoded before it goes into the cell, so markup in it
        /// shows as text. The fixed labels are not encoded.
        /// </summary>
        private TableRow GetValueRow(string cssClass, string label, string value)
        {
            TableRow row = new TableRow();
            row.CssClass = cssClass;
            TableCell cell1 = new TableCell();
            cell1.Text = label;
            row.Cells.Add(cell1);
            TableCell cell2 = new TableCell();
            cell2.Text = HttpUtility.HtmlEncode(value);
            row.Cells.Add(cell2);
            return row;
        }

        private void PopulateYearList()
        {
            var pluginInstance = PluginLoader.GetAdministrationPlugin();
            var list = pluginInstance.GetReportYearFilterValues(this.currentUser);

            foreach (var listItem in list)
            {
                // Each plugin entry becomes an item whose value is the entry's Value as text,
                // which OnInit later parses back to an int. A DropDownList allows only one
                // selected item, so at most one entry may be flagged IsDefault.
                ListItem item = new ListItem(listItem.Text, listItem.Value.ToString());
                item.Selected = listItem.IsDefault;
                this.ddlYear.Items.Add(item);
            }
        }

        private void PopulateUserList()
        {
            var userRepository = new UserRepository();
            List<User> list = new List<User>();
            // System administrators see every user and faculty administrators only the users
            // returned for their purview; any other type leaves the list empty.
            if (this.currentUser.UserType == "System Administrator")
            {
                list = userRepository.GetAll();
            }
            else if (this.currentUser.UserType == "Faculty Administrator")
            {
                list = userRepository.GetUsersInFacultyAdministratorPurview(this.currentUser.Id);
            }

            foreach (var user in list)
            {
                // The display name is shown, and the Id is what gets posted back.
                this.ddlUser.Items.Add(new ListItem(user.DisplayName, user.Id.ToString()));
            }
        }
    }
}
