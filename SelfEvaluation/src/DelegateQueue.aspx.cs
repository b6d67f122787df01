/*
 * Lists queue items from the queue plugin and lets the user move checked items forward, move them
 * back or recall single items, with an optional switch to an alter-ego account. OnInit redirects
 * anonymous users, sets up the toggle and, on the first request only, fills the filters and binds
 * the grid. RefreshView is the single place that queries the plugin with the current filters and
 * sets the titles, the error list, the buttons and the grid data source. The action handlers work
 * only on checked rows of the current page, reading the response id from each row's hidden field,
 * and then call RefreshView and DataBind so the new state and any errors render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using NHibernate;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Helpers;
using SelfEvaluation.Configuration;
using Telerik.Web.UI;
using SelfEvaluation.Plugins;

namespace SelfEvaluation
{
    public partial class DelegateQueue : System.Web.UI.Page
    {
        /// <summary>
        /// Assigned in OnInit. Every later handler assumes it is non-null because the redirect ends
        /// the request for anonymous users.
        /// </summary>
        User loggedInUser = null;

        /// <summary>
        /// Built fresh on each request and filled only by btnApprove_Click. It is shown only when
        /// RefreshView runs after the approvals have been processed.
        /// </summary>
        List<String> errors = new List<String>();

        protected override void OnInit(EventArgs e)
        {
            loggedInUser = UserSession.Current.LoginUser;
            if (loggedInUser == null)
            {
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            // The toggle appears only for users that have an alter ego, and its label names the
            // account the user would switch to.
            if (loggedInUser.AlterEgo != null)
            {
                lbToggleAlterEgo.Visible = true;
                if (UserSession.Current.IsUsingAlterEgo)
                {
                    lbToggleAlterEgo.Text = "Switch To Department Chair Account";
                }
                else
                {
                    lbToggleAlterEgo.Text = "Switch To Conference Leader Account";
                }
            }

            // The list items persist across postbacks in view state, so adding them again on a
            // postback would duplicate the entries.
            if (!Page.IsPostBack)
            {
                ddlShow.Items.Add(new ListItem("All", QueueShowFilter.All.ToString()));
                ddlShow.Items.Add(new ListItem("Action Required", QueueShowFilter.ActionRequired.ToString()));
                ddlShow.SelectedValue = QueueShowFilter.ActionRequired.ToString();

                IQueuePlugin queuePlugin = PluginLoader.GetQueuePlugin();
                // The years are looked up for AliasOrSelf, and the item the plugin marks IsDefault
                // becomes the initial selection.
                List<LookupListItem<int>> queueYears = queuePlugin.GetDelegateQueueYearFilterValues(loggedInUser.AliasOrSelf);
                foreach (LookupListItem<int> item in queueYears)
                {
                    ListItem i = new ListItem(item.Text, item.Value.ToString());
                    i.Selected = item.IsDefault;
                    ddlEvaluationYear.Items.Add(i);
                }

                RefreshView();
                // RefreshView only assigns DataSource, so DataBind is needed here for the first
                // render.
                rgQueue.DataBind();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Serializes the logged-in user itself, not the alias, into the hidden field on every
            // load.
            hfUser.Value = JsonHelper.Serialize(new UserDto(loggedInUser));
        }

        protected void btnGo_Click(object sender, EventArgs e)
        {
            RefreshView();
            rgQueue.DataBind();
        }

        protected void btnApprove_Click(object sender, EventArgs e)
        {
            ResponseRepository responseRepository = new ResponseRepository();
            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();
            EntityRepository<Assessment> assessmentRepository = new EntityRepository<Assessment>();
            IWorkflowPlugin workflowPlugin = PluginLoader.GetWorkflowPlugin();
            IPrivilegeManager privilegeManager = PluginLoader.GetPrivilegeManagerPlugin();
            IAssessmentsPlugin assessmentPlugin = PluginLoader.GetAssessmentsPlugin();

            // rgQueue.Items holds only the rows rendered on the current page, so checked state on
            // other pages is never seen.
            foreach (GridDataItem item in rgQueue.Items)
            {
                CheckBox cbSelect = (CheckBox)item.Cells[0].FindControl("cbSelect");

                if (cbSelect.Checked)
                {
                    HiddenField hfResponseId = (HiddenField)item.Cells[0].FindControl("hfResponseId");
                    // ItemDataBound fills hfResponseId for every data row, which is what lets
                    // Value be read without a null check.
                    int? responseId = hfResponseId.Value.ToNullableInt();

                    Response responseToMoveForward = responseRepository.GetById(responseId.Value);

                    ResponsePrivileges userPrivileges = privilegeManager.GetUserPrivilegesForResponse(loggedInUser, responseToMoveForward);
                    // Privileges are checked again on the server for each response. Rows without
                    // MoveNext are skipped with no message.
                    if (userPrivileges.Has(ResponsePrivilege.MoveNext))
                    {
                        List<WorkflowStep> worflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(responseToMoveForward.User.Id, responseToMoveForward.ResponseType);
                        // Picks the step whose Position equals the response's current
                        // WorkflowPosition. That step's user is the one whose assessment is
                        // checked below.
                        WorkflowStep step = worflowSteps.FirstOrDefault(ws => ws.Position == responseToMoveForward.WorkflowPosition);

                        Assessment userAssessment = assessmentPlugin.GetAssessmentOfResponseFromUser(responseToMoveForward, step.StepUser);

                        // The role is looked up from AliasOrSelf's user type, while the privilege
                        // check above used loggedInUser. Roles with this right skip the assessment
                        // check entirely.
                        if (RoleSettings.For(loggedInUser.AliasOrSelf.UserType).WorkflowRights.CanApproveResponsesWithoutAssessment)
                        {
                            workflowPlugin.MoveToNextStep(responseToMoveForward, loggedInUser.AliasOrSelf);
                        }
                        else
                        {
                            // All three answers must be non-empty. A missing assessment or any
                            // blank answer blocks that one response only, and the loop goes on to
                            // the next row.
                            if (userAssessment == null || userAssessment.AnswerToQuestion01.IsNullOrEmpty() || userAssessment.AnswerToQuestion02.IsNullOrEmpty() || userAssessment.AnswerToQuestion03.IsNullOrEmpty())
                            {
                                errors.Add(String.Format("You must provide an assessment of {0} before submitting.", responseToMoveForward.User.DisplayName));
                            }
                            else
                            {
                                workflowPlugin.MoveToNextStep(responseToMoveForward, loggedInUser.AliasOrSelf);
                            }
                        }

                    }

                }
            }

            // Rebuilding after the loop makes the errors collected above and the moved items show
            // in a single render.
            RefreshView();
            rgQueue.DataBind();
        }

        protected void btnReject_Click(object sender, EventArgs e)
        {
            ResponseRepository responseRepository = new ResponseRepository();
            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();
            IWorkflowPlugin workflowPlugin = PluginLoader.GetWorkflowPlugin();
            IPrivilegeManager privilegeManager = PluginLoader.GetPrivilegeManagerPlugin();

            foreach (GridDataItem item in rgQueue.Items)
            {
                CheckBox cbSelect = (CheckBox)item.Cells[0].FindControl("cbSelect");

                if (cbSelect.Checked)
                {
                    HiddenField hfResponseId = (HiddenField)item.Cells[0].FindControl("hfResponseId");
                    int? responseId = hfResponseId.Value.ToNullableInt();

                    Response responseToMoveBackward = responseRepository.GetById(responseId.Value);

                    ResponsePrivileges userPrivileges = privilegeManager.GetUserPrivilegesForResponse(loggedInUser, responseToMoveBackward);
                    if (userPrivileges.Has(ResponsePrivilege.MovePrevious))
                    {
                        User returnToUser = null;
                        // With this right, the response goes back to its submitter. Otherwise the
                        // loop keeps the last IsDefault user it finds: with A (default) and B, A
                        // is chosen; with A and B both default, B is chosen; with no default, null
                        // is passed to MoveToPreviousStep.
                        if (RoleSettings.For(loggedInUser.AliasOrSelf.UserType).WorkflowRights.MovePreviousReturnsToSubmitter)
                        {
                            returnToUser = responseToMoveBackward.User;
                        }
                        else
                        {
                            List<LookupListItem<User>> selectablePreviousUsers = workflowPlugin.GetPreviousStepUsers(responseToMoveBackward, loggedInUser.AliasOrSelf);
                            foreach (LookupListItem<User> user in selectablePreviousUsers)
                            {
                                if (user.IsDefault)
                                {
                                    returnToUser = user.Value;
                                }
                            }
                        }

                        workflowPlugin.MoveToPreviousStep(responseToMoveBackward, loggedInUser.AliasOrSelf, returnToUser);
                    }
                }
            }

            RefreshView();
            rgQueue.DataBind();
        }

        /// <summary>
        /// Fires when the grid needs data, for example on paging. Only DataSource is set here
        /// because the grid binds itself after this event.
        /// </summary>
        protected void rgQueue_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            RefreshView();
        }

        protected void rgQueue_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                DelegateQueueItem item = (DelegateQueueItem)e.Item.DataItem;

                HiddenField hfResponseId = (HiddenField)e.Item.FindControl("hfResponseId");
                // This id is what the approve and reject handlers read back on postback.
                hfResponseId.Value = item.ResponseId.Value.ToString();

                // The reject handler also reads this checkbox, so only rows that can move next can
                // be selected for either button.
                if (!item.CanMoveToNext)
                {
                    CheckBox cbSelect = (CheckBox)e.Item.FindControl("cbSelect");
                    cbSelect.Visible = false;
                }

                Literal ltrReviewType = (Literal)e.Item.FindControl("ltrReviewType");
                // Every value other than "Full", including null, is shown as "Abbr.".
                ltrReviewType.Text = item.ReviewType == "Full" ? "Full" : "Abbr.";

                HyperLink hlView = (HyperLink)e.Item.FindControl("hlView");
                if (item.CanView)
                {
                    hlView.NavigateUrl = String.Format("ViewResponse.aspx?responseId={0}", item.ResponseId);
                }
                else
                {
                    hlView.Visible = false;
                }

                HyperLink cvLink = (HyperLink)e.Item.FindControl("hlCvDownload");
                if (!String.IsNullOrEmpty(item.CvFileName))
                {
                    // Builds a transient Response carrying only the id, the user id and the CV
                    // file name. It is used just for the file-store lookup and is never loaded or
                    // saved.
                    Response response = new Response();
                    response.Id = item.ResponseId.Value;
                    response.User = new User() { Id = item.UserId.Value };
                    response.CvFileName = item.CvFileName;

                    var fileStore = PluginLoader.GetFileStorePlugin();

                    var fileStoreInfo = fileStore.GetCurriculumVitaeFileInfo(response);

                    // Only an Available CV gets a real link. Any other status shows the link with
                    // an empty URL and a "still processing" tooltip.
                    if (item.CvStatus == CvStatus.Available)
                    {
                        cvLink.NavigateUrl = fileStoreInfo.Url;
                        cvLink.CssClass = "cvLinkAvailable";
                        cvLink.ToolTip = "CV Uploaded";
                    }
                    else
                    {
                        cvLink.NavigateUrl = "";
                        cvLink.CssClass = "cvLinkPending";
                        cvLink.ToolTip = "CV Upload Still Processing";
                    }

                    
                }
                else
                {
                    cvLink.CssClass = "cvLinkNone";
                    cvLink.ToolTip = "CV Not Uploaded";
                }

                LinkButton lbRecall = (LinkButton)e.Item.FindControl("lbRecall");
                if (item.CanRecall)
                {
                    // The response id travels to lbRecall_Click through CommandArgument.
                    lbRecall.CommandArgument = item.ResponseId.Value.ToString();
                }
                else
                {
                    lbRecall.Visible = false;
                }
            }
            else if (e.Item is GridPagerItem)
            {
                // Rebuilds the page-size choices as 25, 50 and 100. Each item is tagged with the
                // master table view's client id, which the grid's client script uses to apply the
                // size.
                RadComboBox combo = (RadComboBox)e.Item.FindControl("PageSizeComboBox");
                combo.Items.Clear();
                combo.Items.Add(new RadComboBoxItem("25"));
                combo.FindItemByText("25").Attributes.Add("ownerTableViewId", rgQueue.MasterTableView.ClientID);
                combo.Items.Add(new RadComboBoxItem("50"));
                combo.FindItemByText("50").Attributes.Add("ownerTableViewId", rgQueue.MasterTableView.ClientID);
                combo.Items.Add(new RadComboBoxItem("100"));
                combo.FindItemByText("100").Attributes.Add("ownerTableViewId", rgQueue.MasterTableView.ClientID);

                // The grid's current page size is expected to be one of the three values, because
                // the item to select is looked up by its text.
                combo.FindItemByText(e.Item.OwnerTableView.PageSize.ToString()).Selected = true;
            }

        }

        protected void rgQueue_PageSizeChanged(object sender, GridPageSizeChangedEventArgs e)
        {
            // Keeps ddlShowCount in step with the grid, since RefreshView takes PageSize from that
            // list and would otherwise undo the change.
            ddlShowCount.SelectedValue = e.NewPageSize.ToString();
        }

        protected void lbRecall_Click(object sender, EventArgs e)
        {
            LinkButton lbRecall = (LinkButton)sender;
            int? responseId = lbRecall.CommandArgument.ToNullableInt();

            IWorkflowPlugin workflowPlugin = PluginLoader.GetWorkflowPlugin();

            ResponseRepository rr = new ResponseRepository();
            Response recalledResponse = rr.GetById(responseId.Value);
            // Reads the session's current login user again rather than the field and recalls the
            // response as its AliasOrSelf.
            workflowPlugin.Recall(recalledResponse, UserSession.Current.LoginUser.AliasOrSelf);
            RefreshView();
            rgQueue.DataBind();
        }

        protected void lbToggleAlterEgo_Click(object sender, EventArgs e)
        {
            // Switching accounts flips the session's state, and the redirect below then rebuilds
            // the page for the new state.
            if (UserSession.Current.IsUsingAlterEgo)
            {
                UserSession.Current.StopUsingAlterEgo();
            }
            else
            {
                UserSession.Current.StartUsingAlterEgo();
            }

            // the page controls don't take into account the selected user, so reload the entire page
            Response.Redirect("~/DelegateQueue.aspx");
        }

        private void RefreshView()
        {
            IQueuePlugin queuePlugin = PluginLoader.GetQueuePlugin();

            // The filter list value is parsed back into QueueShowFilter. An empty year selection
            // becomes null, and the paging configuration is default-constructed.
            DelegateQueueView queueView = queuePlugin.GetDelegateQueueView(
                loggedInUser.AliasOrSelf,
                (QueueShowFilter)Enum.Parse(typeof(QueueShowFilter), ddlShow.SelectedValue),
                ddlEvaluationYear.SelectedValue.ToNullableInt(),
                tbDisplayName.Text,
                new PagedQueryConfiguration());

            ltrPageTitle.Text = queueView.PageTitle;
            hlAdminHomeLink.Visible = queueView.ShowAdminHomeLink;
            hlFacultyProfileLink.Visible = queueView.ShowMyEvaluationsLink;

            // Errors exist only when this runs after btnApprove_Click in the same request; every
            // other path hides the panel.
            if (errors.Count > 0)
            {
                blErrors.DataSource = errors;
                blErrors.DataBind();
                pnlErrors.Visible = true;
            }
            else
            {
                pnlErrors.Visible = false;
            }

            // The header titles go to columns 2 and 3 by position, so reordering the grid's
            // columns changes which headers receive them.
            rgQueue.Columns[2].HeaderText = queueView.PrimaryDelegateColumnTitle;
            rgQueue.Columns[3].HeaderText = queueView.SecondaryDelegateColumnTitle;
            btnApprove.Text = queueView.MoveNextButtonText;
            btnReject.Text = queueView.MovePreviousButtonText;

            // Exists looks at every returned item, not just the current page. The Approve button
            // shows if any item can move next, and Reject if any can move back.
            bool showApprove = queueView.QueueItems.Exists(item => item.CanMoveToNext);
            bool showReject = queueView.QueueItems.Exists(item => item.CanMoveToPrevious);

            if (showApprove)
            {
                btnApprove.Visible = true;
            }
            else
            {
                btnApprove.Visible = false;
            }

            if (showReject)
            {
                btnReject.Visible = true;
            }
            else
            {
                btnReject.Visible = false;
            }

            if (showApprove || showReject)
            {
                pnlWithSelected.Visible = true;
            }
            else
            {
                pnlWithSelected.Visible = false;
            }

            // ToInt parses the text of the selected page-size item.
            rgQueue.MasterTableView.PageSize = ddlShowCount.SelectedValue.ToInt();
            rgQueue.DataSource = queueView.QueueItems;
        }
    }
}
