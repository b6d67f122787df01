/*
 * Shows the signed-in user's profile details and their queue of evaluation responses in a Telerik
 * RadGrid, with per-row links to download a CV and to view, edit or recall a response.
 * RefreshQueue sets the grid's data source from the queue plugin, and the grid's NeedDataSource
 * event calls it again whenever the grid asks for data. ItemDataBound turns each
 * FacultyQueueItem's flags and statuses into links. A recall posts back with the response id, runs
 * the workflow plugin, then refreshes and rebinds so the queue shows the new state.
 */
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation
{
    public partial class FacultyProfile : System.Web.UI.Page
    {
        /// <summary>
        /// Captured in OnLoad and read again in ItemDataBound for the CV owner's id, so a row bound
        /// before OnLoad would find it null.
        /// </summary>
        private User loginUser = null;

        protected override void OnInit(EventArgs e)
        {
            // The redirect runs in OnInit, before OnLoad dereferences the login user.
            if (null == UserSession.Current.LoginUser)
            {
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            this.loginUser = UserSession.Current.LoginUser;
            // Only faculty users who cannot be linked lose the delegate queue link; users of every
            // other type keep it.
            if (this.loginUser.UserType == "Faculty" && !this.loginUser.CanBeLinkedUser)
            {
                this.hlDelegateQueueLink.Visible = false;
            }

            this.lblUsername.Text = this.loginUser.Login;
            this.lblDisplayName.Text = this.loginUser.DisplayName;
            this.lblHospitalTitle.Text = this.loginUser.FullHospitalTitle;
            // A missing date shows as empty text. In the custom format "/" is replaced by the
            // culture's date separator.
            this.lblHospitalEffectiveDate.Text = this.loginUser.HospitalEffectiveDate.HasValue ? this.loginUser.HospitalEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
            this.lblMedicalSchoolTitle.Text = this.loginUser.FullMedicalSchoolTitle;
            this.lblMedicalSchoolEffectiveDate.Text = this.loginUser.MedicalSchoolEffectiveDate.HasValue ? this.loginUser.MedicalSchoolEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
            this.lblPrimaryDivision.Text = this.loginUser.PrimaryDivision != null ? this.loginUser.PrimaryDivision.Name : string.Empty;
            this.lblPrimarySubdivision.Text = this.loginUser.PrimarySubdivision != null ? this.loginUser.PrimarySubdivision.Name : string.Empty;
            // Research-only takes precedence over the clinical division; when neither applies, the
            // label keeps the text the markup gave it.
            if (this.loginUser.ResearchOnly) this.lblClinicalDivision.Text = "Research Only";
            else if (this.loginUser.ClinicalDivision != null) this.lblClinicalDivision.Text = this.loginUser.ClinicalDivision.Name;

            this.RefreshQueue();
        }

        /// <summary>
        /// Only assigns the data source without calling DataBind; binding happens when the grid
        /// requests data or on Rebind.
        /// </summary>
        private void RefreshQueue()
        {
            IQueuePlugin queuePlugin = PluginLoader.GetQueuePlugin();
            var facultyQueueItems = queuePlugin.GetFacultyQueueItems(UserSession.Current.LoginUser);
            this.rgQueue.DataSource = facultyQueueItems;
        }

        protected void rgQueue_NeedDataSource(object source, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            RefreshQueue();
        }

        protected void rgQueue_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            // Header, footer and other non-data items are skipped; only data rows carry a
            // FacultyQueueItem.
            if (e.Item is Telerik.Web.UI.GridDataItem)
            {
                Telerik.Web.UI.GridDataItem item = (Telerik.Web.UI.GridDataItem)e.Item;

                FacultyQueueItem queueItem = (FacultyQueueItem)item.DataItem;

                HyperLink hlCvDownload = (HyperLink)item.FindControl("hlCvDownload");
                // Three CV states. With no file name, the link shows the "none" style and has no
                // URL. A file that is not Available shows the pending style. Only an Available
                // file gets the file store's URL, though the store is queried for any named file.
                if (!string.IsNullOrEmpty(queueItem.CvFileName))
                {
                    // A minimal Response holding just the id, the owner id and the file name is
                    // all the file store call receives.
                    Response response = new Response();
                    response.Id = queueItem.ResponseId.Value;
                    response.User = new User()
                    {
                        Id = this.loginUser.Id
                    };
                    response.CvFileName = queueItem.CvFileName;

                    IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                    UploadedFileInfo fileInfo = fileStore.GetCurriculumVitaeFileInfo(response);

                    if (queueItem.CvStatus == CvStatus.Available)
                    {
                        hlCvDownload.NavigateUrl = fileInfo.Url;
                        hlCvDownload.CssClass = "cvLinkAvailable";
                        hlCvDownload.ToolTip = "CV Uploaded";
                    }
                    else
                    {
                        hlCvDownload.NavigateUrl = "";
                        hlCvDownload.CssClass = "cvLinkPending";
                        hlCvDownload.ToolTip = "CV Upload Still Processing";
                    }
                }
                else
                {
                    hlCvDownload.NavigateUrl = "";
                    hlCvDownload.CssClass = "cvLinkNone";
                    hlCvDownload.ToolTip = "CV Not Uploaded";
                }

                HyperLink hlViewLink = (HyperLink)item.FindControl("hlViewLink");
                if (queueItem.CanView)
                {
                    hlViewLink.Text = "View";
                    hlViewLink.NavigateUrl = string.Format("ViewResponse.aspx?responseId={0}", queueItem.ResponseId);
                    // Completed responses open in popup mode in a new window; other viewable
                    // responses navigate in place.
                    if (queueItem.Status == "Completed")
                    {
                        hlViewLink.NavigateUrl = string.Format("ViewResponse.aspx?responseId={0}&mode=popup", queueItem.ResponseId);
                        hlViewLink.Target = "_blank";
                    }
                }
                else
                {
                    hlViewLink.Visible = false;
                }

                HyperLink hlEditLink = (HyperLink)item.FindControl("hlEditLink");
                if (queueItem.CanEdit)
                {
                    hlEditLink.Text = "Edit";
                    hlEditLink.NavigateUrl = string.Format("EditResponse.aspx?responseId={0}", queueItem.ResponseId);
                }
                else
                {
                    hlEditLink.Visible = false;
                }

                LinkButton lbRecallLink = (LinkButton)item.FindControl("lbRecallLink");
                if (queueItem.CanRecall)
                {
                    lbRecallLink.Text = "Recall";
                    // The response id travels in CommandArgument, from which recallLink_Click
                    // parses it back.
                    lbRecallLink.CommandArgument = queueItem.ResponseId.ToString();
                }
                else
                {
                    lbRecallLink.Visible = false;
                }
            }
        }

        /// <summary>
        /// Loads the response by the parsed id, recalls it as the current user, then reloads the
        /// data and rebinds so each row's links reflect the new status.
        /// </summary>
        protected void recallLink_Click(object sender, EventArgs e)
        {
            LinkButton recallLink = (LinkButton)sender;
            int? responseId = recallLink.CommandArgument.ToNullableInt();

            IWorkflowPlugin workflowPlugin = PluginLoader.GetWorkflowPlugin();

            Domain.Repositories.ResponseRepository responseRepo = new Domain.Repositories.ResponseRepository();
            Response response = responseRepo.GetById(responseId.Value);

            workflowPlugin.Recall(response, UserSession.Current.LoginUser);

            RefreshQueue();
            rgQueue.Rebind();
        }
    }
}
