/*
 * Lists the evaluations the signed-in user may manage, and lets them copy or delete one. OnInit
 * loads the user and their administrator assignments, and sends anyone without department-level
 * purview away. RefreshEvaluationList runs on every load and every grid data request. It fills the
 * year and department dropdowns and the grid's data source, and narrows both to department-level
 * assignments for faculty administrators. The copy and delete handlers read their input from
 * hidden fields, check purview, and write inside a unit of work. They then refresh and rebind the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Admin.Evaluations
{
    /// <summary>
    /// UI for listing, copying and deleting evaluations
    /// </summary>
    public class List : System.Web.UI.Page
    {
        #region controls
        protected System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected System.Web.UI.WebControls.Panel pnlFlash;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected Telerik.Web.UI.RadGrid rgEvaluations;
        /// <summary>
        /// These hidden fields carry the input for the copy and delete handlers, which read them
        /// instead of the dropdowns.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfEvaluationId;
        protected System.Web.UI.WebControls.HiddenField hfDepartmentId;
        protected System.Web.UI.WebControls.HiddenField hfYear;
        protected System.Web.UI.WebControls.HiddenField hfReviewType;
        protected System.Web.UI.WebControls.Button btnCopyEvaluation;
        protected System.Web.UI.WebControls.Button btnDeleteEvaluation;
        protected System.Web.UI.WebControls.DropDownList ddlDepartmentForCopy;
        protected System.Web.UI.WebControls.DropDownList ddlYearForCopy;
        protected System.Web.UI.WebControls.DropDownList ddlReviewTypeForCopy;
        #endregion

        #region properties
        /// <summary>
        /// Set in OnInit and read by every later handler and by HasDepartmentPurview.
        /// </summary>
        private User currentUser = null;
        /// <summary>
        /// The user's administrator assignments, loaded once per request and reused for each
        /// purview check and list filter.
        /// </summary>
        private List<AdministratorAssignment> assignments = null;
        #endregion

        #region event handlers

        protected override void OnInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                // The single-argument Response.Redirect ends the request, so the code below runs
                // only for a logged-in user; the current path and query go along as the redirect
                // value.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            AdministratorAssignmentRepository adminRepository = new AdministratorAssignmentRepository();
            assignments = adminRepository.GetForUser(currentUser.Id);

            // A user without department-level purview is sent to the error page before any data is
            // loaded.
            if (!currentUser.HasDepartmentLevelPurview(assignments))
            {
                Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }


            // Hidden at the start of each request; the handlers pass it to FlashErrors when they
            // have an error to report.
            pnlFlash.Visible = false;
        }
        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on postbacks too, so the dropdowns and grid data source are rebuilt before the
            // click handlers run.
            RefreshEvaluationList();
        }

        /// <summary>
        /// Handles the NeedDataSource event of the rgEvaluations control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridNeedDataSourceEventArgs"/> instance containing the event data.</param>
        protected void rgEvaluations_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // RadGrid raises this when it needs data, for example on paging, sorting or Rebind.
            RefreshEvaluationList();
        }


        /// <summary>
        /// Handles the ItemDataBound event of the rgEvaluations control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridItemEventArgs"/> instance containing the event data.</param>
        protected void rgEvaluations_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Only data rows carry an Evaluation as their DataItem; header and footer items are
            // skipped.
            if (e.Item is GridDataItem)
            {
                GridDataItem dataItem = e.Item as GridDataItem;
                Evaluation evaluation = (Evaluation)e.Item.DataItem;

                // Exposes the evaluation id in the row's HTML for client-side use.
                dataItem.Attributes.Add("data-id", evaluation.Id.ToString());
                // Any review type other than "Full", including null, is shown as "Abbreviated".
                dataItem["ReviewType"].Text = evaluation.ReviewType == "Full" ? "Full" : "Abbreviated";

                PlaceHolder phEdit = (PlaceHolder)dataItem.FindControl("phEditLink");
                // Archived evaluations lose their edit link; every other status keeps it.
                if (evaluation.Status == "Archived")
                {
                    phEdit.Visible = false;
                }
                else
                {
                    phEdit.Visible = true;
                }

                PlaceHolder phDelete = (PlaceHolder)dataItem.FindControl("phDeleteLink");
                // The delete link follows the same rule, so an archived evaluation shows neither
                // link.
                if (evaluation.Status == "Archived")
                {
                    phDelete.Visible = false;
                }
                else
                {
                    phDelete.Visible = true;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCopyEvaluation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void btnCopyEvaluation_Click(object sender, EventArgs e)
        {
            // The .Value calls below need the evaluation id, department and year to be present; a
            // null throws InvalidOperationException.
            int? evaluationIdToCopy = hfEvaluationId.Value.ToNullableInt();
            int? departmentIdForCopy = hfDepartmentId.Value.ToNullableInt();
            int? yearForCopy = hfYear.Value.ToNullableInt();
            string reviewTypeForCopy = hfReviewType.Value;

            EvaluationRepository evaluationRepository = new EvaluationRepository();
            Evaluation evaluationToCopy = evaluationRepository.GetById(evaluationIdToCopy.Value);

            List<Evaluation> evaluations = evaluationRepository.EvaluationsForDepartment(departmentIdForCopy.Value);

            // Looks for a template that already has the target department, year and review type.
            // SingleOrDefault throws if more than one such evaluation exists. Example: copying to
            // department 3 for year Y as "Full" collides with any department-3, year-Y "Full"
            // evaluation.
            Evaluation existingEvaluation = evaluations.SingleOrDefault(evaluation =>
                evaluation.Department.Id == departmentIdForCopy && evaluation.Year == yearForCopy
                && evaluation.ReviewType == reviewTypeForCopy);

            // Permission is checked before duplicates. Both the source's department and the target
            // department must be in purview, and a missing source evaluation gets the same
            // permission message.
            if (evaluationToCopy == null
                || !HasDepartmentPurview(evaluationToCopy.Department.Id)
                || !HasDepartmentPurview(departmentIdForCopy))
            {
                List<string> errors = new List<string>();
                errors.Add("You do not have permission to copy this evaluation template to the selected department.");
                this.FlashErrors(pnlFlash, errors);
            }
            else if (existingEvaluation == null)
            {
                // Copies only when no matching evaluation exists for the target department, year
                // and review type.
                CopyEvaluation(evaluationIdToCopy.Value, departmentIdForCopy.Value, yearForCopy.Value, reviewTypeForCopy);
            }
            else
            {
                List<string> errors = new List<string>();
                errors.Add("There is already an evaluation template for the selected year, department, and review type.");
                this.FlashErrors(pnlFlash, errors);
            }

            // Refresh before Rebind so the grid shows the new copy.
            RefreshEvaluationList();
            rgEvaluations.Rebind();
        }

        /// <summary>
        /// Handles the Click event of the btnDeleteEvaluation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void btnDeleteEvaluation_Click(object sender, EventArgs e)
        {
            int? evaluationId = hfEvaluationId.Value.ToNullableInt();

            // The load, the checks and the delete share one unit of work.
            using (UnitOfWork work = UnitOfWork.Start())
            {
                EvaluationRepository repository = new EvaluationRepository();

                Evaluation evaluation = repository.GetById(evaluationId.Value);

                List<string> errors = new List<string>();
                if (evaluation == null || !HasDepartmentPurview(evaluation.Department.Id))
                {
                    errors.Add("You do not have permission to delete this evaluation.");
                    this.FlashErrors(pnlFlash, errors);
                }
                else if (evaluation.Status == "Active" || evaluation.Status == "Archived")
                {
                    errors.Add("An evaluation can only be deleted when it has a status of pending.");
                    this.FlashErrors(pnlFlash, errors);
                }
                else
                {
                    repository.Delete(evaluation);
                }

                // Commit runs in all three branches, including when nothing was deleted.
                work.Commit();
            }

            RefreshEvaluationList();
            rgEvaluations.Rebind();
        }
        #endregion

        #region methods

        /// <summary>
        /// Determines whether the current user has department level purview over the given department.
        /// </summary>
        /// <param name="departmentId">The department id.</param>
        /// <returns><c>true</c> if the user may manage the department's evaluations; otherwise, <c>false</c>.</returns>
        private bool HasDepartmentPurview(int? departmentId)
        {
            // Any user type other than "Faculty Administrator" has purview over every department.
            if (currentUser.UserType != "Faculty Administrator")
            {
                return true;
            }

            // Counts only assignments to the department itself, with no division and no
            // subdivision. Example: an assignment to department 5 with a division set does not
            // grant purview over department 5.
            return assignments.Count(x =>
                x.Department.Id == departmentId
                && x.Division == null
                && x.Subdivision == null) > 0;
        }

        /// <summary>
        /// Refreshes the evaluation list on the page.
        /// </summary>
        private void RefreshEvaluationList()
        {
            //add in the ddlYearForCopy   
            int year = DateTime.Now.Year;
            // Cleared first because this method can run several times per request (load,
            // NeedDataSource, handler), which would otherwise add duplicate items.
            ddlYearForCopy.Items.Clear();
            // Years run from 2008 through next year with the current year selected; if the current
            // year is Y, the list holds 2008 to Y+1.
            for (int i = 2008; i <= year + 1; i++)
            {
                ListItem temporaryItem = new ListItem(i.ToString(), i.ToString());
                if (i == year)
                    temporaryItem.Selected = true;
                ddlYearForCopy.Items.Add(temporaryItem);
            }

            //Grab department list from the database
            DepartmentRepository departmentRepository = new DepartmentRepository();
            List<Department> allDepartments = departmentRepository.GetAll();
            List<Department> myDepartments = new List<Department>();
            // Faculty administrators see only departments they hold a department-level assignment
            // for; every other user type sees all of them.
            if (currentUser.UserType == "Faculty Administrator")
            {
                foreach (Department department in allDepartments)
                {
                    int assignmentCountByUser = assignments.Count(x => 
                        x.Department.Id == department.Id 
                        && x.Division == null 
                        && x.Subdivision == null);
                    if (assignmentCountByUser > 0) myDepartments.Add(department);
                }
            }
            else
            {
                myDepartments = allDepartments;
            }

            //Bind the department dropdown
            ddlDepartmentForCopy.DataSource = myDepartments;
            ddlDepartmentForCopy.DataTextField = "Name";
            ddlDepartmentForCopy.DataValueField = "Id";
            // Binds the filtered departments, shown by Name and valued by Id.
            ddlDepartmentForCopy.DataBind();
            
            //Grab list of evaluations from the database
            EvaluationRepository repository = new EvaluationRepository();
            List<Evaluation> allEvaluations = repository.GetAll();
            List<Evaluation> myEvaluations = new List<Evaluation>();

            // Evaluations are filtered by the same department-level rule, using each evaluation's
            // department.
            if (currentUser.UserType == "Faculty Administrator")
            {
                foreach (Evaluation evaluation in allEvaluations)
                {
                    int assignmentCountByUser = assignments.Count(x => 
                        x.Department.Id == evaluation.Department.Id 
                        && x.Division == null 
                        && x.Subdivision == null);
                    if (assignmentCountByUser > 0) myEvaluations.Add(evaluation);
                }
            }
            else
            {
                // The grid's DataSource is only set here; the grid binds it in its own cycle or on
                // the handlers' Rebind calls.
                myEvaluations = allEvaluations;
            }
            //Bind the evaluation grid
            rgEvaluations.DataSource = myEvaluations;
        }

        /// <summary>
        /// Copies the evaluation.
        /// </summary>
        /// <param name="evaluationIdToCopy">The evaluation id to copy.</param>
        /// <param name="departmentIdForCopy">The department id for copy.</param>
        /// <param name="yearForCopy">The year for copy.</param>
        /// <param name="reviewTypeForCopy">The review type for copy.</param>
        private void CopyEvaluation(int evaluationIdToCopy, int departmentIdForCopy, int yearForCopy, string reviewTypeForCopy)
        {
            // The load, clone and save share one unit of work and are committed together.
            using (UnitOfWork work = UnitOfWork.Start())
            {
                EvaluationRepository repository = new EvaluationRepository();
                DepartmentRepository deptRepository = new DepartmentRepository();

                // Reloads the source inside this unit of work rather than reusing the instance
                // loaded by the click handler.
                Evaluation evaluationToCopy = repository.GetById(evaluationIdToCopy);
                Evaluation newEvaluation = evaluationToCopy.Clone();

                // The clone takes its target year, department and review type from the handler's
                // input.
                newEvaluation.Year = yearForCopy;
                newEvaluation.Department = deptRepository.GetById(departmentIdForCopy);
                newEvaluation.ReviewType = reviewTypeForCopy;
                // A new copy starts as Pending, so its edit and delete links show and the delete
                // handler allows removing it.
                newEvaluation.Status = "Pending";

                repository.Save(newEvaluation);

                work.Commit();
            }
        }
        #endregion
    }
}
