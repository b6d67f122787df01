/*
 * Lets a signed-in administrator choose a department, division and subdivision scope and send
 * reminder emails to submitters, reviewers or both through the administration plugin, then shows
 * any failed sends. The scope ids are read early in the page cycle, from the posted form or the
 * query string. OnLoad then rebuilds the three cascading drop-downs from the user's administrator
 * assignments and snaps each id to a value that the rebuilt list actually holds. The send handler
 * runs after OnLoad, so it sends with these adjusted ids.
 */
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Admin.Reminders
{
    public partial class Reminders : System.Web.UI.Page
    {
        /// <summary>
        /// Set in OnPreInit and read by every later step without a null check; a missing login user
        /// is redirected before the rest of the page runs.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// Scope ids shared by the load and click steps; each Populate method may overwrite its id
        /// with the current selection of its list.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;

        protected override void OnPreInit(EventArgs e)
        {
            this.currentUser = UserSession.Current.LoginUser;
            if (this.currentUser == null)
            {
                // Response.Redirect ends the request here, passing the current path and query as
                // the redirect parameter.
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
        }

        protected override void OnInit(EventArgs e)
        {
            if (this.Page.IsPostBack)
            {
                // During Init the drop-downs have not yet loaded their posted values, so the raw
                // form entries are read by each control's UniqueID.
                this.selectedDepartmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();
                this.selectedDivisionId = Request.Form[ddlDivision.UniqueID].ToNullableInt();
                this.selectedSubdivisionId = Request.Form[ddlSubdivision.UniqueID].ToNullableInt();
            }
            else
            {
                // First visit: the scope comes from query-string parameters, e.g.
                // ?departmentId=3&divisionId=7 preselects those entries if the user's lists
                // contain them.
                this.selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();
                this.selectedDivisionId = Request.QueryString["divisionId"].ToNullableInt();
                this.selectedSubdivisionId = Request.QueryString["subdivisionId"].ToNullableInt();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The lists are rebuilt on every request, postbacks included, so each level is filled
            // from the ids read in OnInit.
            DepartmentRepository departmentRepo = new DepartmentRepository();
            List<Department> departments = departmentRepo.GetAll();

            AdministratorAssignmentRepository administratorAssignmentRepo = new AdministratorAssignmentRepository();
            List<AdministratorAssignment> assignments = administratorAssignmentRepo.GetForUser(this.currentUser.Id);

            // PopulateDepartmentList leaves selectedDepartmentId matching the selected entry of
            // the list it built from departments, which is what lets the lookup below find the
            // department.
            this.PopulateDepartmentList(departments, assignments);
            if (this.selectedDepartmentId.HasValue)
            {
                Department department = departments.FirstOrDefault(x => x.Id == this.selectedDepartmentId.Value);
                // Divisions come only from the chosen department, so a division id that does not
                // belong to it is not kept; PopulateDivisionList falls back to its list's own
                // selection.
                this.PopulateDivisionList(department.Divisions.ToList(), assignments);
                if (this.selectedDivisionId.HasValue)
                {
                    Division division = department.Divisions.FirstOrDefault(x => x.Id == this.selectedDivisionId.Value);
                    this.PopulateSubdivisionList(division.Subdivisions.ToList(), assignments);
                }
                else
                {
                    // With no division chosen, the subdivision list is emptied so it shows no
                    // entries from an earlier division.
                    this.ddlSubdivision.Items.Clear();
                }
            }
            else
            {
                this.ddlDivision.Items.Clear();
                this.ddlSubdivision.Items.Clear();
            }
        }

        /// <summary>
        /// Each checked box triggers one plugin call with the current scope. Only results whose
        /// Status is not Success are kept. With neither box checked, no mail is sent and the result
        /// panel still appears.
        /// </summary>
        protected void btnSendReminders_Click(object sender, EventArgs e)
        {
            IAdministrationPlugin administrationPlugin = PluginLoader.GetAdministrationPlugin();
            List<SendEmailResult> errorResults = new List<SendEmailResult>();

            if (this.cbSubmitters.Checked)
            {
                List<SendEmailResult> results = administrationPlugin.SendReminderToSubmitters(this.currentUser, this.selectedDepartmentId, this.selectedDivisionId, this.selectedSubdivisionId);
                errorResults.AddRange(results.Where(x => x.Status != SendEmailStatus.Success));
            }

            if (this.cbReviewers.Checked)
            {
                List<SendEmailResult> results = administrationPlugin.SendReminderToReviewers(this.currentUser, this.selectedDepartmentId, this.selectedDivisionId, this.selectedSubdivisionId);
                errorResults.AddRange(results.Where(x => x.Status != SendEmailStatus.Success));
            }

            // Setup is hidden and the result is shown whether or not any send failed; the error
            // panel and grid appear only when at least one failure was collected.
            this.pnlSetup.Visible = false;
            this.pnlResult.Visible = true;

            if (errorResults.Count > 0)
            {
                this.pnlErrors.Visible = true;
                this.rgErrors.DataSource = errorResults;
                this.rgErrors.DataBind();
            }
        }

        protected void btnDone_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Admin/Home.aspx");
        }

        /// <summary>
        /// A "System Administrator" (exact, case-sensitive match) sees every department after a
        /// leading "Any" entry. Other users see only departments that appear in at least one of
        /// their assignments.
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            this.ddlDepartment.Items.Clear();
            if (this.currentUser.UserType == "System Administrator")
            {
                this.ddlDepartment.Items.Add(new System.Web.UI.WebControls.ListItem("Any", string.Empty));
            }
            foreach (Department department in departments)
            {
                if (this.currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == department.Id) > 0)
                {
                    this.ddlDepartment.Items.Add(new System.Web.UI.WebControls.ListItem(department.Name, department.Id.ToString()));
                }
            }
            // Keeps the requested id only when the rebuilt list holds it. Otherwise the id is
            // taken from the list: a drop-down that has items but no selection reports its first
            // item, e.g. "Any" for an administrator or the first assigned department for others.
            if (this.selectedDepartmentId.HasValue && this.ddlDepartment.Items.FindByValue(this.selectedDepartmentId.ToString()) != null)
            {
                this.ddlDepartment.SelectedValue = selectedDepartmentId.Value.ToString();
            }
            else
            {
                this.selectedDepartmentId = this.ddlDepartment.SelectedValue.ToNullableInt();
            }
        }

        /// <summary>
        /// Administrators, and users holding an assignment on the selected department with no
        /// division, get "Any" plus every division of the department. Anyone else gets only the
        /// divisions named in one of their assignments, with no "Any".
        /// </summary>
        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            this.ddlDivision.Items.Clear();
            if (this.currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == this.selectedDepartmentId && x.Division == null) > 0)
            {
                this.ddlDivision.Items.Add(new ListItem("Any", string.Empty));
                foreach (Division division in divisions)
                {
                    this.ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {
                foreach (Division division in divisions)
                {
                    if (assignments.Count(x => x.Division != null && x.Division.Id == division.Id) > 0)
                    {
                        this.ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }
            // Same snapping rule as the department list; an empty list reports an empty
            // SelectedValue.
            if (this.selectedDivisionId.HasValue && this.ddlDivision.Items.FindByValue(this.selectedDivisionId.ToString()) != null)
            {
                this.ddlDivision.SelectedValue = this.selectedDivisionId.Value.ToString();
            }
            else
            {
                this.selectedDivisionId = ddlDivision.SelectedValue.ToNullableInt();
            }
        }

        /// <summary>
        /// Full access also comes from an assignment on the selected division that has no
        /// subdivision. "Any" is added only when the division has subdivisions, so a division
        /// without them yields an empty list. Example: an assignment for division 7 with no
        /// subdivision shows "Any" plus all of division 7's subdivisions.
        /// </summary>
        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            this.ddlSubdivision.Items.Clear();
            if (this.currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == this.selectedDepartmentId && x.Division == null) > 0
                                                                    || assignments.Count(x => x.Division != null && x.Division.Id == this.selectedDivisionId && x.Subdivision == null) > 0)
            {
                if (subdivisions.Count > 0) this.ddlSubdivision.Items.Add(new System.Web.UI.WebControls.ListItem("Any", string.Empty));
                foreach (Subdivision subdivision in subdivisions)
                {
                    this.ddlSubdivision.Items.Add(new System.Web.UI.WebControls.ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            else
            {
                foreach (Subdivision subdivision in subdivisions)
                {
                    if (assignments.Count(x => x.Subdivision != null && x.Subdivision.Id == subdivision.Id) > 0)
                    {
                        this.ddlSubdivision.Items.Add(new System.Web.UI.WebControls.ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }
            if (this.selectedSubdivisionId.HasValue && this.ddlSubdivision.Items.FindByValue(this.selectedSubdivisionId.ToString()) != null)
            {
                this.ddlSubdivision.SelectedValue = this.selectedSubdivisionId.Value.ToString();
            }
            else
            {
                this.selectedSubdivisionId = ddlSubdivision.SelectedValue.ToNullableInt();
            }
        }
    }
}
