/*
 * On first load, OnInit fills the year list from the queue plugin with its IsDefault item
 * preselected, the department list from DepartmentRepository, and a division list holding only
 * Any, then binds the grid. Choosing a department refills the divisions. Go and the grid's
 * NeedDataSource both run RefreshView, which asks the queue plugin for the system queue using the
 * current filter values and the loggedInUser field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain;
using SelfEvaluation.Helpers;
using Telerik.Web.UI;
using SelfEvaluation.Plugins;

namespace SelfEvaluation
{
    /// <summary>
    /// The queue of every response, filtered by year,
    /// department, division and name, each linked to its ViewResponse page.
    /// </summary>
    public partial class SystemQueue : System.Web.UI.Page
    {
        /// <summary>
        /// Set again in OnInit on every request, so the event handlers and RefreshView, which run
        /// later in the page lifecycle, see the signed-in user.
        /// </summary>
        User loggedInUser = null;

        protected override void OnInit(EventArgs e)
        {
            loggedInUser = UserSession.Current.LoginUser;
            if (loggedInUser == null)
            {
                // The one-argument Response.Redirect ends the request, so the list filling below
                // runs only when a user is signed in.
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            // The lists are filled only on the first request; on postbacks the drop-down lists
            // keep their items and selections through view state.
            if (!Page.IsPostBack)
            {
                IQueuePlugin queuePlugin = PluginLoader.GetQueuePlugin();
                List<LookupListItem<int>> queueYears = queuePlugin.GetDelegateQueueYearFilterValues(loggedInUser);
                foreach (LookupListItem<int> item in queueYears)
                {
                    ListItem i = new ListItem(item.Text, item.Value.ToString());
                    i.Selected = item.IsDefault;
                    ddlEvaluationYear.Items.Add(i);
                }

                // Any comes first with an empty value; departments follow in the order GetAll
                // returns them, while divisions are sorted by name in the handler below.
                ddlDepartment.Items.Add(new ListItem("Any", String.Empty));
                foreach (Department department in new DepartmentRepository().GetAll())
                {
                    ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
                }
                ddlDivision.Items.Add(new ListItem("Any", String.Empty));

                RefreshView();
                // RefreshView only assigns the DataSource, so DataBind is what makes the grid show
                // it on first load.
                rgQueue.DataBind();
            }
        }

        protected void ddlDepartment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing first keeps a previously chosen department's divisions from piling up, and
            // Any is added again because Clear removes it as well.
            ddlDivision.Items.Clear();
            ddlDivision.Items.Add(new ListItem("Any", String.Empty));

            int? departmentId = ddlDepartment.SelectedValue.ToNullableInt();
            if (departmentId.HasValue)
            {
                Department department = new DepartmentRepository().GetById(departmentId.Value);
                // The divisions come from the chosen department's own collection, sorted by name.
                foreach (Division division in department.Divisions.OrderBy(x => x.Name))
                {
                    ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
        }

        protected void btnGo_Click(object sender, EventArgs e)
        {
            RefreshView();
            // Binding here shows the results for the new filters at once, instead of waiting for
            // the grid to ask for data.
            rgQueue.DataBind();
        }

        protected void rgQueue_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // RadGrid raises NeedDataSource whenever it needs its rows again, as on paging or
            // sorting; the grid binds itself afterwards, so only DataSource is set here.
            RefreshView();
        }

        private void RefreshView()
        {
            IQueuePlugin queuePlugin = PluginLoader.GetQueuePlugin();

            // Each call passes a new default PagedQueryConfiguration and the filters as the
            // controls show them now, so a paging or sorting request uses the current selections
            // even if Go was not pressed.
            rgQueue.DataSource = queuePlugin.GetSystemQueueItems(
                loggedInUser,
                ddlEvaluationYear.SelectedValue.ToNullableInt(),
                ddlDepartment.SelectedValue.ToNullableInt(),
                ddlDivision.SelectedValue.ToNullableInt(),
                tbDisplayName.Text,
                new PagedQueryConfiguration());
        }
    }
}
