/*
 * User control that lists the file addenda of a response in a Telerik grid and lets users with the
 * ManageAddenda privilege upload more. The host sets Response and CurrentUser before OnLoad, which
 * uses them to ask the privilege plugin whether to show the upload panel. The grid takes its rows
 * from Response.Addenda on demand, and each row's view link gets its URL from the file-store
 * plugin. An upload stores the file through the plugin, adds it to the response, saves the
 * response in a unit of work and rebinds the grid.
 */
using System;
using System.Web.UI;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Plugins;
using Telerik.Web.UI;

namespace SelfEvaluation.Controls
{
    public class ResponseAddenda : UserControl
    {
        protected System.Web.UI.WebControls.PlaceHolder phNoAddenda;
        protected RadGrid rgResponseAddenda;
        protected System.Web.UI.WebControls.Panel pnlUpload;
        protected System.Web.UI.WebControls.FileUpload fuAddendum;
        protected System.Web.UI.WebControls.Button btnUpload;

        private Response response;
        private User currentUser;

        /// <summary>
        /// This property hides the control's inherited HttpResponse, so inside this class Response
        /// means the domain response entity.
        /// </summary>
        public Response Response
        {
            get { return response; }
            set { response = value; }
        }

        public User CurrentUser
        {
            get { return currentUser; }
            set { currentUser = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            IPrivilegeManager privilegeManager = PluginLoader.GetPrivilegeManagerPlugin();
            // Privileges are checked for CurrentUser.AliasOrSelf, not for CurrentUser directly.
            ResponsePrivileges responsePrivileges = privilegeManager.GetUserPrivilegesForResponse(CurrentUser.AliasOrSelf, Response);

            if (responsePrivileges.Has(ResponsePrivilege.ManageAddenda))
            {
                pnlUpload.Visible = true;
            }
            else
            {
                pnlUpload.Visible = false;
            }
        }

        protected void rgResponseAddenda_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            if (Response.Addenda.Count > 0)
            {
                rgResponseAddenda.DataSource = Response.Addenda;
                phNoAddenda.Visible = false;
                rgResponseAddenda.Visible = true;
            }
            else
            {
                // With no addenda, no DataSource is set and the placeholder takes the grid's
                // place.
                phNoAddenda.Visible = true;
                rgResponseAddenda.Visible = false;
            }
        }

        protected void rgResponseAddenda_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                ResponseAddendum addendum = (ResponseAddendum)e.Item.DataItem;
                IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                UploadedFileInfo fileInfo = fileStore.GetResponseAddendumFileInfo(addendum);
                // The link is looked up in the third cell (index 2), so this lookup depends on the
                // grid's column order in the markup.
                System.Web.UI.WebControls.HyperLink hlView = (System.Web.UI.WebControls.HyperLink)e.Item.Cells[2].FindControl("hlView");
                hlView.NavigateUrl = fileInfo.Url;
            }
        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            if (fuAddendum.HasFile)
            {
                IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                ResponseAddendum addendum = new ResponseAddendum();
                addendum.Response = this.Response;
                fileStore.SaveResponseAddendum(addendum, fuAddendum.FileName, fuAddendum.FileContent);
                // The addendum is added to the Addenda collection before the response is saved, so
                // the saved response includes it.
                Response.Addenda.Add(addendum);
                using (UnitOfWork unitOfWork = UnitOfWork.Start())
                {
                    ResponseRepository responseRepo = new ResponseRepository();
                    responseRepo.Save(this.Response);
                    unitOfWork.Commit();
                }

                phNoAddenda.Visible = false;
                rgResponseAddenda.Visible = true;

                // The grid is rebound by hand so the new addendum shows in the same postback.
                rgResponseAddenda.DataSource = Response.Addenda;
                rgResponseAddenda.DataBind();
            }
        }
    }
}
