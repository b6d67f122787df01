/*
 * Shows a grid of users to a logged-in administrator and lets them delete a user. The grid is
 * filtered by department, division, subdivision and name, and the administrator's assignments
 * limit which choices are offered. The request runs in order: OnPreInit demands a logged-in user,
 * and OnInit reads the requested filter into fields, from the posted form on a postback or from
 * the query string on a first visit. OnLoad then rebuilds the three cascading dropdowns, and the
 * Populate*List methods write any choice the dropdown does not offer back into those fields. Click
 * handlers and the grid's NeedDataSource read these corrected fields, and OnPreRender copies the
 * applied filter into hidden fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Admin;
using SelfEvaluation.Helpers;
using Telerik.Web.UI;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Admin.Users
{
    public partial class List : Page
    {
        #region Fields

        /// <summary>
        /// Set in OnPreInit and read by nearly every other method, which expect it to be non-null.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// The requested department, then overwritten by PopulateDepartmentList with the value the
        /// dropdown actually holds. The other filter ids below follow the same pattern for their
        /// own dropdowns.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;
        /// <summary>
        /// The name filter is passed straight to UserRepository.GetAll and is never checked against
        /// a dropdown.
        /// </summary>
        private string nameFilter = String.Empty;

        #endregion Fields

        #region Event Handlers

        /// <summary>
        /// Resolves the logged-in user before anything else uses currentUser.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            this.currentUser = UserSession.Current.LoginUser;
            if (this.currentUser == null)
            {
                // The one-argument Response.Redirect ends the current response, so no later
                // handler runs with a null currentUser. The current path and query are passed
                // along as the return target.
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", this.Request.Url.PathAndQuery));
            }
        }

        /// <summary>
        /// Posted values are loaded into the controls only after Init, so a postback reads the raw
        /// form by each control's UniqueID to get the user's new choice in time for OnLoad.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (this.Page.IsPostBack)
            {
                this.selectedDepartmentId = Request.Form[this.ddlDepartment.UniqueID].ToNullableInt();
                this.selectedDivisionId = Request.Form[this.ddlDivision.UniqueID].ToNullableInt();
                this.selectedSubdivisionId = Request.Form[this.ddlSubdivision.UniqueID].ToNullableInt();
                this.nameFilter = Request.Form[this.tbNameFilter.UniqueID];
            }
            else
            {
                // A first visit takes its filter from the query string, so a filtered list can be
                // linked to directly.
                this.selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();
                this.selectedDivisionId = Request.QueryString["divisionId"].ToNullableInt();
                this.selectedSubdivisionId = Request.QueryString["subdivisionId"].ToNullableInt();
                this.nameFilter = Request.QueryString["nameFilter"];
            }
        }

        /// <summary>
        /// OnLoad runs before click events, so btnFilter_Click and btnDeleteUser_Click see the
        /// fields after the dropdowns have corrected them.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                // On a first visit the grid is given its data here. On postbacks it gets its data
                // through rgUsers_NeedDataSource or a handler's Rebind.
                this.RefreshUserList();
            }

            // The dropdowns are rebuilt on every request, even a first visit where RefreshUserList
            // has just built them. Each rebuild clears and refills the lists and corrects the
            // selection again.
            DepartmentRepository departmentRepository = new DepartmentRepository();
            List<Department> departments = departmentRepository.GetAll();

            AdministratorAssignmentRepository administratorAssignmentRepository = new AdministratorAssignmentRepository();
            List<AdministratorAssignment> assignments = administratorAssignmentRepository.GetForUser(this.currentUser.Id);

            this.PopulateDepartmentList(
                departments,
                assignments);

            if (this.selectedDepartmentId != null)
            {
                // PopulateDepartmentList has just replaced selectedDepartmentId with a value
                // present in the department dropdown, so this lookup uses an offered id.
                Department selectedDepartment = departments.FirstOrDefault(x => x.Id == this.selectedDepartmentId.Value);

                this.PopulateDivisionList(
                    selectedDepartment.Divisions.ToList(),
                    assignments);

                if (this.selectedDivisionId != null)
                {
                    Division selectedDivision = selectedDepartment.Divisions.FirstOrDefault(x => x.Id == this.selectedDivisionId.Value);

                    this.PopulateSubdivisionList(
                        selectedDivision.Subdivisions.ToList(),
                        assignments);
                }
                else
                {
                    // With no division chosen there is nothing to list subdivisions for.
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
        /// Runs after all handlers, so the hidden fields record the filter that was actually
        /// applied, including any corrections made by the Populate methods.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            this.hfDepartmentFilter.Value = this.ddlDepartment.SelectedValue;
            this.hfDivisionFilter.Value = this.ddlDivision.SelectedValue;
            this.hfSubdivisionFilter.Value = this.ddlSubdivision.SelectedValue;
            this.hfNameFilter.Value = this.tbNameFilter.Text;
            base.OnPreRender(e);
        }

        /// <summary>
        /// RadGrid raises this when it needs data, for example when paging, sorting or after
        /// Rebind. It re-queries with the current field values and leaves the binding to the grid.
        /// </summary>
        protected void rgUsers_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            this.PopulateUserList(
                this.selectedDepartmentId,
                this.selectedDivisionId,
                this.selectedSubdivisionId,
                this.nameFilter);
        }

        /// <summary>
        /// Tags each data row with its user's id as a data-id attribute for the rendered markup.
        /// </summary>
        protected void rgUsers_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                User user = (User)e.Item.DataItem;
                e.Item.Attributes.Add("data-id", user.Id.ToString());
            }
            else if (e.Item is GridPagerItem)
            {
                // Replaces the pager's page-size choices with 25, 50 and 100. Each choice is
                // tagged with the client id of the master table view it controls.
                RadComboBox pageSizeComboBox = (RadComboBox)e.Item.FindControl("PageSizeComboBox");

                pageSizeComboBox.Items.Clear();
                pageSizeComboBox.Items.Add(new RadComboBoxItem("25"));
                pageSizeComboBox.FindItemByText("25").Attributes.Add("ownerTableViewId", this.rgUsers.MasterTableView.ClientID);
                pageSizeComboBox.Items.Add(new RadComboBoxItem("50"));
                pageSizeComboBox.FindItemByText("50").Attributes.Add("ownerTableViewId", this.rgUsers.MasterTableView.ClientID);
                pageSizeComboBox.Items.Add(new RadComboBoxItem("100"));
                pageSizeComboBox.FindItemByText("100").Attributes.Add("ownerTableViewId", this.rgUsers.MasterTableView.ClientID);

                // Selects the choice whose text equals the table view's current PageSize, for
                // example "50" when PageSize is 50.
                pageSizeComboBox.FindItemByText(e.Item.OwnerTableView.PageSize.ToString()).Selected = true;
            }
        }

        /// <summary>
        /// By now OnInit and OnLoad have loaded and corrected the posted filter. Refreshing
        /// recomputes the export link and data source, and Rebind makes the grid show them.
        /// </summary>
        protected void btnFilter_Click(object sender, EventArgs e)
        {
            this.RefreshUserList();
            this.rgUsers.Rebind();
        }

        /// <summary>
        /// The user id comes from hfUserId, which the page is expected to fill before this button
        /// posts.
        /// </summary>
        protected void btnDeleteUser_Click(object sender, EventArgs e)
        {
            UserRepository userRepository = new UserRepository();
            User user = userRepository.GetById(this.hfUserId.Value.ToNullableInt().Value);

            List<String> errorMessages = new List<string>();

            // The checks run in a fixed order and only the first failing one is reported, as a
            // single message. The user is deleted only when every check passes.
            if (!this.CanManageUser(user))
            {
                errorMessages.Add("You are not permitted to delete this user.");
                this.FlashErrors(this.pnlFlash, errorMessages);
            }
            else if (this.UserIsDelegate(user.Id))
            {
                errorMessages.Add("The user you are trying to delete is configured as the delegate to one or more users. Reassign all of the subordinate users to different delegates before deleting this user.");
                this.FlashErrors(this.pnlFlash, errorMessages);
            }
            else if (this.UserHasActiveResponses(user.Id))
            {
                errorMessages.Add("The user you are trying to delete has already filled out one or more evaluations. To maintain data integrity this user cannot be deleted. Set the inactive date for the user to indicate that they no longer participate in the evaluation process.");
                this.FlashErrors(this.pnlFlash, errorMessages);
            }
            else if (this.UserHasTakenActionOnResponse(user.Id))
            {
                errorMessages.Add("The user you are trying to delete has participated in the evaluation process. To maintain data integrity this user cannot be deleted. Set the inactive date for the user to indicate that they no longer participate in the evaluation process.");
                this.FlashErrors(this.pnlFlash, errorMessages);
            }
            else if (this.UserHasAssessments(user.Id))
            {
                errorMessages.Add("The user you are trying to delete has already assessed one or more evaluations. To maintain data integrity this user cannot be deleted. Set the inactive date for the user to indicate that they no longer participate in the evaluation process.");
                this.FlashErrors(this.pnlFlash, errorMessages);
            }
            else if (this.UserHasComments(user.Id))
            {
                errorMessages.Add("The user you are trying to delete has already commented on evaluations. To maintain data integrity this user cannot be deleted. Set the inactive date for the user to indicate that they no longer participate in the evaluation process.");
                this.FlashErrors(this.pnlFlash, errorMessages);
            }
            else
            {
                this.DeleteUser(user);
            }

            // Runs whether or not the delete happened, so the grid and export link always match
            // the current filter.
            this.RefreshUserList();
            this.rgUsers.Rebind();
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Rebuilds the dropdowns, sets the grid's data source and points the export link at the
        /// narrowest level chosen.
        /// </summary>
        private void RefreshUserList()
        {
            DepartmentRepository departmentRepository = new DepartmentRepository();
            List<Department> departments = departmentRepository.GetAll();

            AdministratorAssignmentRepository administratorAssignmentRepository = new AdministratorAssignmentRepository();
            List<AdministratorAssignment> assignments = administratorAssignmentRepository.GetForUser(this.currentUser.Id);

            this.PopulateDepartmentList(
                departments,
                assignments);

            if (this.selectedDepartmentId != null)
            {
                Department selectedDepartment = departments.FirstOrDefault(x => x.Id == this.selectedDepartmentId.Value);

                this.PopulateDivisionList(
                    selectedDepartment.Divisions.ToList(),
                    assignments);

                if (this.selectedDivisionId != null)
                {
                    Division selectedDivision = selectedDepartment.Divisions.FirstOrDefault(x => x.Id == this.selectedDivisionId.Value);

                    this.PopulateSubdivisionList(
                        selectedDivision.Subdivisions.ToList(),
                        assignments);
                }
                else
                {
                    this.ddlSubdivision.Items.Clear();
                }
            }
            else
            {
                this.ddlDivision.Items.Clear();
                this.ddlSubdivision.Items.Clear();
            }

            this.PopulateUserList(
                this.selectedDepartmentId,
                this.selectedDivisionId,
                this.selectedSubdivisionId,
                this.nameFilter);

            // Only one id goes into the export link, the most specific one set. For example,
            // department 3 with division 8 selected gives "?divisionId=8".
            if (this.selectedSubdivisionId != null)
                this.hlExport.NavigateUrl = "~/Admin/Users/Export.aspx?subdivisionId=" + this.selectedSubdivisionId;
            else if (this.selectedDivisionId != null)
                this.hlExport.NavigateUrl = "~/Admin/Users/Export.aspx?divisionId=" + this.selectedDivisionId;
            else if (this.selectedDepartmentId != null)
                this.hlExport.NavigateUrl = "~/Admin/Users/Export.aspx?departmentId=" + this.selectedDepartmentId;
            else
                this.hlExport.NavigateUrl = "~/Admin/Users/Export.aspx";
        }

        /// <summary>
        /// A "System Administrator" may manage anyone. Anyone else needs a department selected and
        /// the target user must appear in the list for the current department, division and
        /// subdivision, with the name filter ignored. The dropdown corrections keep that filter
        /// inside the caller's assignments, so this scopes permission to them.
        /// </summary>
        private bool CanManageUser(User user)
        {
            if (this.currentUser.UserType == "System Administrator")
                return true;
            // Without a selected department the check would list users across all departments, so
            // it refuses instead.
            if (this.selectedDepartmentId == null)
                return false;
            UserRepository userRepository = new UserRepository();
            return userRepository.GetAll(this.selectedDepartmentId, this.selectedDivisionId, this.selectedSubdivisionId, null).Any(x => x.Id == user.Id);
        }

        /// <summary>
        /// Returns true if any workflow step involving this user belongs to a different workflow
        /// user. Such a step means the user stands in for someone else.
        /// </summary>
        private bool UserIsDelegate(int userId)
        {
            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();
            List<WorkflowStep> steps = workflowStepRepository.GetWorkflowStepsInvolvingUser(userId);

            foreach (WorkflowStep step in steps)
            {
                if (step.WorkflowUser.Id != userId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A response counts as active once its status is anything other than "Not Started".
        /// </summary>
        private bool UserHasActiveResponses(int userId)
        {
            ResponseRepository responseRepository = new ResponseRepository();
            List<Response> responses = responseRepository.GetResponsesForUser(userId);

            foreach (Response response in responses)
            {
                if (response.Status != "Not Started")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the user has made at least one assessment.
        /// </summary>
        private bool UserHasAssessments(int userId)
        {
            AssessmentRepository assessmentRepository = new AssessmentRepository();
            List<Assessment> assessments = assessmentRepository.GetAssessmentsFromUser(userId);

            if (assessments.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the user has written at least one comment.
        /// </summary>
        private bool UserHasComments(int userId)
        {
            CommentRepository commentRepository = new CommentRepository();
            List<Comment> comments = commentRepository.CommentsFromUser(userId);

            if (comments.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the user has at least one recorded workflow action.
        /// </summary>
        private bool UserHasTakenActionOnResponse(int userId)
        {
            WorkflowActionRepository workflowActionRepository = new WorkflowActionRepository();
            List<WorkflowAction> actions = workflowActionRepository.WorkflowActionsFromUser(userId);

            if (actions.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the user's responses before the user, and commits both in one unit of work. By
        /// the time this is called, UserHasActiveResponses has found every remaining response still
        /// "Not Started".
        /// </summary>
        private void DeleteUser(User user)
        {
            using (UnitOfWork unitOfWork = UnitOfWork.Start())
            {
                ResponseRepository responseRepository = new ResponseRepository();
                List<Response> responses = responseRepository.GetResponsesForUser(user.Id);

                foreach (Response response in responses)
                {
                    responseRepository.Delete(response);
                }

                UserRepository userRepository = new UserRepository();
                userRepository.Delete(user);

                unitOfWork.Commit();
            }
        }

        /// <summary>
        /// Only assigns the data source; the grid binds it later, through NeedDataSource, Rebind or
        /// the page's data binding.
        /// </summary>
        private void PopulateUserList(int? selectedDepartmentId, int? selectedDivisionId, int? selectedSubdivisionId, string nameFilter)
        {
            UserRepository userRepository = new UserRepository();
            List<User> users = userRepository.GetAll(selectedDepartmentId, selectedDivisionId, selectedSubdivisionId, nameFilter);
            this.rgUsers.DataSource = users;
        }

        /// <summary>
        /// A "System Administrator" gets "Any", with an empty value, and every department. Other
        /// users see only the departments named in at least one of their assignments, at any level.
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            this.ddlDepartment.Items.Clear();

            if (this.currentUser.UserType == "System Administrator")
            {
                this.ddlDepartment.Items.Add(new ListItem("Any", String.Empty));
            }

            foreach (Department department in departments)
            {
                if (this.currentUser.UserType == "System Administrator" ||
                    assignments.Count(x =>
                                      x.Department.Id == department.Id) > 0)
                {
                    this.ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
                }
            }

            // Corrects the requested department. Suppose departmentId=7 is asked for but is not
            // offered. FindByValue returns null, so the field takes the dropdown's SelectedValue.
            // With nothing selected, that is the first item: "Any" for a system administrator,
            // otherwise the first permitted department.
            if (this.selectedDepartmentId != null &&
                this.ddlDepartment.Items.FindByValue(this.selectedDepartmentId.ToString()) != null)
            {
                this.ddlDepartment.SelectedValue = this.selectedDepartmentId.Value.ToString();
            }
            else
            {
                this.selectedDepartmentId = this.ddlDepartment.SelectedValue.ToNullableInt();
            }
        }

        /// <summary>
        /// The full list, with "Any", is offered to a system administrator or to anyone with a
        /// department-wide assignment (no division) for the selected department. Otherwise only
        /// divisions named in one of the user's assignments are listed.
        /// </summary>
        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            this.ddlDivision.Items.Clear();

            if (this.currentUser.UserType == "System Administrator" ||
                assignments.Count(x =>
                                  x.Department.Id == selectedDepartmentId &&
                                  selectedDepartmentId != null &&
                                  x.Division == null) > 0)
            {
                this.ddlDivision.Items.Add(new ListItem("Any", String.Empty));

                foreach (Division division in divisions)
                {
                    this.ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {
                // This branch does not check the assignment's department. The divisions passed in
                // already belong to the selected department, so only matching ids get through.
                foreach (Division division in divisions)
                {
                    if (assignments.Count(x =>
                                          x.Division != null &&
                                          x.Division.Id == division.Id) > 0)
                    {
                        this.ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }

            // Corrects the division in the same way as the department: an unlisted id is replaced
            // by the dropdown's current selection.
            if (this.selectedDivisionId != null &&
                this.ddlDivision.Items.FindByValue(this.selectedDivisionId.ToString()) != null)
            {
                this.ddlDivision.SelectedValue = this.selectedDivisionId.Value.ToString();
            }
            else
            {
                this.selectedDivisionId = this.ddlDivision.SelectedValue.ToNullableInt();
            }
        }

        /// <summary>
        /// The full list is granted by a system administrator role, by a department-wide assignment
        /// for the selected department, or by a division-wide assignment (no subdivision) for the
        /// selected division. Otherwise only subdivisions named in an assignment appear.
        /// </summary>
        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            this.ddlSubdivision.Items.Clear();

            if (this.currentUser.UserType == "System Administrator" ||
                assignments.Count(x =>
                                  x.Department.Id == this.selectedDepartmentId &&
                                  this.selectedDepartmentId != null &&
                                  x.Division == null) > 0 ||
                assignments.Count(x =>
                                  x.Division != null &&
                                  x.Division.Id == this.selectedDivisionId &&
                                  this.selectedDivisionId != null &&
                                  x.Subdivision == null) > 0)
            {
                // "Any" is added only when subdivisions exist, so a division without subdivisions
                // leaves this dropdown empty.
                if (subdivisions.Count > 0)
                    this.ddlSubdivision.Items.Add(new ListItem("Any", String.Empty));

                foreach (Subdivision subdivision in subdivisions)
                {
                    this.ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            else
            {
                foreach (Subdivision subdivision in subdivisions)
                {
                    if (assignments.Count(x =>
                                          x.Subdivision != null &&
                                          x.Subdivision.Id == subdivision.Id) > 0)
                    {
                        this.ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }

            // Corrects the subdivision like the other levels. An empty dropdown gives an empty
            // SelectedValue, which is what the field then receives.
            if (this.selectedSubdivisionId != null &&
                this.ddlSubdivision.Items.FindByValue(this.selectedSubdivisionId.ToString()) != null)
            {
                this.ddlSubdivision.SelectedValue = this.selectedSubdivisionId.Value.ToString();
            }
            else
            {
                this.selectedSubdivisionId = this.ddlSubdivision.SelectedValue.ToNullableInt();
            }
        }

        #endregion Methods
    }
}
