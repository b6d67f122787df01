/*
 * Loads every form file from the repository into the rgFormFiles grid and adjusts how its rows and
 * pager are rendered. The data source is set on the first request and again whenever the grid
 * raises NeedDataSource, and the grid does the binding itself. During binding, each data row is
 * tagged with its entity id, and the pager's page-size choices are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using Telerik.Web.UI;

namespace SelfEvaluation.Admin.FormFiles
{
    public partial class List : System.Web.UI.Page
    {
        protected override void OnLoad(EventArgs e)
        {
            // Only the first request fills the grid here, because on postbacks the grid asks for
            // its data through NeedDataSource.
            if (!Page.IsPostBack)
            {
                RefreshUserList();
            }
        }

        protected void rgFormFiles_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            PopulateFormFileList();
        }

        protected void rgFormFiles_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Add id data attribute
            if (e.Item is GridDataItem)
            {
                var dataItem = (FormFile)e.Item.DataItem;
                // The data-id attribute exposes the FormFile Id on the rendered row.
                e.Item.Attributes.Add("data-id", dataItem.Id.ToString());
            }
            else if (e.Item is GridPagerItem)
            {
                // Hack to enforce sequential page size options
                var pageSizeCombo = (RadComboBox)e.Item.FindControl("PageSizeComboBox");
                // Replaces the default page sizes with 25, 50 and 100, and tags each one with the
                // master table view's client id.
                pageSizeCombo.Items.Clear();
                pageSizeCombo.Items.Add(new RadComboBoxItem("25"));
                pageSizeCombo.FindItemByText("25").Attributes.Add("ownerTableViewId", rgFormFiles.MasterTableView.ClientID);
                pageSizeCombo.Items.Add(new RadComboBoxItem("50"));
                pageSizeCombo.FindItemByText("50").Attributes.Add("ownerTableViewId", rgFormFiles.MasterTableView.ClientID);
                pageSizeCombo.Items.Add(new RadComboBoxItem("100"));
                pageSizeCombo.FindItemByText("100").Attributes.Add("ownerTableViewId", rgFormFiles.MasterTableView.ClientID);

                // Selects the entry that matches the current page size; for example, a PageSize of
                // 50 selects the "50" item.
                var pageItem = pageSizeCombo.FindItemByText(e.Item.OwnerTableView.PageSize.ToString());
                pageItem.Selected = true;
            }
        }


        private void RefreshUserList()
        {
            PopulateFormFileList();
        }


        private void PopulateFormFileList()
        {
            var repo = new FormFileRepository();
            var formFiles = repo.GetAll();

            // This only assigns the source, and the grid binds it afterwards.
            rgFormFiles.DataSource = formFiles;
        }


    }
}
