/*
 * Lists reminder templates in a Telerik RadGrid for signed-in users and lets them delete inactive
 * ones. A missing login redirects in OnPreInit, before any data work. On the first request OnLoad
 * assigns the grid's data source directly. Later binds, such as paging, sorting or the Rebind
 * after a delete, go through NeedDataSource. Both paths read every template through the
 * repository's ordered GetAll. Deleting runs inside a unit of work and refuses a template that is
 * still active, showing the reason in the flash panel instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain;
using SelfEvaluation.Helpers;
using Telerik.Web.UI;

namespace SelfEvaluation.Admin.ReminderTemplates
{
    public class List : System.Web.UI.Page
    {
        protected HyperLink hlReturnLink;
        protected Panel pnlFlash;
        protected RadScriptManager RadScriptManager1;
        protected RadGrid rgTemplates;
        protected HiddenField hfTemplateId;
        protected Button btnDeleteTemplate;
        protected HiddenField hfSortExpression;
        protected HiddenField hfSortDirection;
        protected HiddenField hfPageIndex;

        private User currentUser = null;

        protected override void OnPreInit(EventArgs e)
        {
            this.currentUser = UserSession.Current.LoginUser;
            if (this.currentUser == null)
            {
                // The current path and query are passed as the redirect parameter so that login
                // can send the user back here. Response.Redirect with one argument ends the
                // request, so the rest of the page does not run.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                // Only the first request binds here. On postback the grid keeps its state and asks
                // for data through NeedDataSource when it needs it.
                RefreshTemplateList();
            }
        }

        protected void rgTemplates_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
             this.PopulateTemplateList();
        }

        protected void rgTemplates_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                ReminderTemplate template = (ReminderTemplate)e.Item.DataItem;
                // Each data row carries its template id in a data-id attribute that client-side
                // script can read.
                e.Item.Attributes.Add("data-id", template.Id.ToString());
            }
            else if (e.Item is GridPagerItem)
            {
                RadComboBox combo = (RadComboBox)e.Item.FindControl("PageSizeComboBox");
                // The pager's page-size list is replaced by 25, 50 and 100, and each item is
                // tagged with the master table view's client id. The current page size is then
                // selected by its text, so PageSize must be one of these three values for the
                // lookup to find an item.
                combo.Items.Clear();

                combo.Items.Add(new RadComboBoxItem("25"));
                combo.FindItemByText("25").Attributes.Add("ownerTableViewId", rgTemplates.MasterTableView.ClientID);
                combo.Items.Add(new RadComboBoxItem("50"));
                combo.FindItemByText("50").Attributes.Add("ownerTableViewId", rgTemplates.MasterTableView.ClientID);
                combo.Items.Add(new RadComboBoxItem("100"));
                combo.FindItemByText("100").Attributes.Add("ownerTableViewId", rgTemplates.MasterTableView.ClientID);

                combo.FindItemByText(e.Item.OwnerTableView.PageSize.ToString()).Selected = true;
            }
        }

        protected void btnDeleteTemplate_Click(object sender, EventArgs e)
        {
            ReminderTemplateRepository repository = new ReminderTemplateRepository();
            // The template to delete is found by the id in hfTemplateId, which must hold a whole
            // number when the button posts.
            ReminderTemplate template = repository.GetById(hfTemplateId.Value.ToNullableInt().Value);
            List<string> errors = new List<string>();

            // An active template is never deleted. Only the error is shown, and the list is still
            // refreshed below.
            if (template.Active)
            { 
                errors.Add("The template you are trying to delete is currently active. You must set another template of this type as active before deleting this template.");
                this.Page.FlashErrors(this.pnlFlash, errors);            
            }
            else
            {
                this.DeleteTemplate(template);
            }
            // Both branches rebind, so the grid shows the current rows: the deleted template is
            // gone, or the refused one is still listed.
            RefreshTemplateList();
            rgTemplates.Rebind();
        }
        
        
        // Methods
        private void RefreshTemplateList()
        {
            PopulateTemplateList();
        }

        private void DeleteTemplate(ReminderTemplate template)
        {
            // The deletion is made within a unit of work that is committed before it is disposed.
            using (SelfEvaluation.Domain.UnitOfWork unitOfWork = SelfEvaluation.Domain.UnitOfWork.Start())
            {
                ReminderTemplateRepository repository = new ReminderTemplateRepository();
                repository.Delete(template);
                unitOfWork.Commit();
            }
        }
        
        private void PopulateTemplateList()
        {
            ReminderTemplateRepository repository = new ReminderTemplateRepository();
            List<ReminderTemplate> templates = repository.GetAll();
            rgTemplates.DataSource = templates;
        }
    }
}
