/*
 * Builds an admin page where a System Administrator or Faculty Administrator narrows a department,
 * division, subdivision and evaluation through cascading dropdowns, then picks questions from that
 * evaluation. OnPreInit checks the role, and OnInit reads the raw posted or query-string
 * selections into the selected* fields. OnLoad then rebuilds each dropdown in order. Each Populate
 * method either keeps the requested selection or writes the dropdown's fallback back into the
 * matching field, and the next dropdown is built from that value. The evaluation's drop-down,
 * checkbox and checked-paragraph form objects are bound to a repeater whose ItemDataBound handler
 * renders a checkbox, key and type for each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Entities;
using AppSession = SelfEvaluation.Helpers.UserSession;
using SelfEvaluation.Domain.Entities.FormObjects;
using Telerik.Web.UI;

namespace SelfEvaluation.Admin.Reports
{
    public class QuantifiableQuestionsSetup : System.Web.UI.Page
    {
        #region Fields

        /// <summary>
        /// Set once in OnPreInit from the session and read by every later step to decide which
        /// departments, divisions and subdivisions are offered.
        /// </summary>
        private User currentUser = null;

        /// <summary>
        /// The four selections drive the cascade; OnInit fills them from the request, and the
        /// Populate methods may overwrite them with whatever the rebuilt dropdown actually selects.
        /// </summary>
        private int? selectedDepartmentId = null;
        private int? selectedEvaluationId = null;
        private int? selectedDivisionId = null;
        private int? selectedSubdivisionId = null;

        /// <summary>
        /// Controls declared in the page markup; this class rebuilds the dropdown items itself on
        /// every request rather than relying on their posted state.
        /// </summary>
        protected HyperLink hlReturnLink;
        protected DropDownList ddlExcludeSecondary;
        protected DropDownList ddlShowFreeText;
        protected DropDownList ddlDepartment;
        protected DropDownList ddlYear;
        protected DropDownList ddlDivision;
        protected DropDownList ddlSubdivision;
        protected HiddenField hfQuestionIds;
        protected Repeater rptFormObjects;
        protected Panel pnlRunButton;
        protected Table tblAnswerData;
        #endregion

        #region Overrides

        /// <summary>
        /// Runs before any control work, so a visitor without a session user or with another role
        /// never reaches the repositories in OnLoad.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            // Pull user from session
            currentUser = UserSession.Current.LoginUser;

            // If we do not have a user, redirect to the login page
            if (currentUser == null)
            {
				// Redirect(string) ends the response, so the role check below only runs when a
				// user is present.
				this.Response.Redirect(string.Format("~/Login.aspx?redirect={0}", this.Request.Url.PathAndQuery));
            }

            // Only these two exact UserType strings may use the page; every other role is sent
            // back to the admin home page.
            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Admin/Home.aspx");
            }
        }

        /// <summary>
        /// Posted control values are not loaded into the dropdowns until after Init, so each
        /// selection is read straight from Request.Form by the control's UniqueID, with the query
        /// string as a fallback, e.g. a GET with departmentId=7 yields 7 unless a posted value
        /// exists.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Check to see if we have a selected department in the form data (will overwrite)
            selectedDepartmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();

            // Check to see if a department id was passed in the URL
            if (!selectedDepartmentId.HasValue)
                selectedDepartmentId = Request.QueryString["departmentId"].ToNullableInt();

            // Check for a selected division
            selectedDivisionId = FormValue.ToNullableInt(Request.Form, ddlDivision.UniqueID);

            // Check for a division in the url
            if (!selectedDivisionId.HasValue)
                selectedDivisionId = FormValue.ToNullableInt(Request.QueryString, "divisionId");

            // Check for a selected subdivision in the form data
            selectedSubdivisionId = FormValue.ToNullableInt(Request.Form, ddlSubdivision.UniqueID);

            // Check for a subdivision in the url
            if (!selectedSubdivisionId.HasValue)
                selectedSubdivisionId = FormValue.ToNullableInt(Request.QueryString, "subdivisionId");

            // Check for the year
            selectedEvaluationId = FormValue.ToNullableInt(Request.Form, ddlYear.UniqueID);

            // Check for the year in the URL
            if (!selectedEvaluationId.HasValue)
                selectedEvaluationId = FormValue.ToNullableInt(Request.QueryString, "year");
        }

        /// <summary>
        /// The order matters: departments must be resolved before divisions, divisions before
        /// subdivisions, and the department before the year, because each Populate call may change
        /// the selected id that the next step uses.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Create a new repository
            var departmentRepository = new DepartmentRepository();

            // Get all active departments
            var departments = (from d in departmentRepository.GetAll()
                               where d.Active
                               select d).ToList();

            // Create a new repository
            var adminAssignmentRepository = new AdministratorAssignmentRepository();

            // Get all the self assignments for this logged in user
            var assignments = adminAssignmentRepository.GetForUser(currentUser.Id);

            // Populate the dropdown with all self assignments
            PopulateDepartmentList(departments, assignments);

            // When no department ends up selected, for example a System Administrator on "Any",
            // the division and subdivision lists are emptied instead of built.
            if (selectedDepartmentId.HasValue)
            {
                // Select the department
                var department = departments.FirstOrDefault(x => x.Id == selectedDepartmentId.Value);

                // Populate the divisions
                PopulateDivisionList(department.Divisions.Where(x => x.Active).ToList(), assignments);

                // The subdivision list is only built under a resolved division; otherwise it is
                // cleared so no stale subdivisions remain from an earlier request.
                if (selectedDivisionId.HasValue)
                {
                    // Select the division
                    var division = department.Divisions.FirstOrDefault(x => x.Id == selectedDivisionId.Value);

                    // Populate the subdivisions
                    PopulateSubdivisionList(division.Subdivisions.Where(x => x.Active).ToList(), assignments);
                }
                else
                {
                    // Clear out the sub division list
                    ddlSubdivision.Items.Clear();
                }
            }
            else
            {
                // Clear out the lists
                ddlDivision.Items.Clear();
                ddlSubdivision.Items.Clear();
            }

            // Populate the year
            if (selectedDepartmentId.HasValue)
            {
                // May replace selectedEvaluationId with the newest evaluation when the requested
                // one is not in this department's list.
                PopulateYearList(selectedDepartmentId.Value);
            }
            else
            {
                // Clear out the year list
                ddlYear.Items.Clear();
            }

            // Hide the run report button
            pnlRunButton.Visible = false;

            // Check for a selected evaluation
            if (selectedEvaluationId.HasValue)
            {
                // Binds the question repeater and, when the evaluation has form objects, shows it
                // together with the run button hidden just above.
                PopulateQuestionList(selectedEvaluationId.Value);
            }
            else
            {
                // Hide the repeater for selecting questions
                rptFormObjects.Visible = false;
            }
        }

        #endregion

        protected void rptFormObjects_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows have no data item, so only data rows are filled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Get the form object for this item
                SelfEvaluation.Domain.Entities.FormObjects.IFormObject formObject = (SelfEvaluation.Domain.Entities.FormObjects.IFormObject)e.Item.DataItem;

                // Select the controls out of the header
                Literal ltrSelect = (Literal)e.Item.FindControl("ltrSelect");
                // Each row's checkbox carries the form object's Id in its data-id attribute.
                ltrSelect.Text = string.Format("<input type=\"checkbox\" class=\"select-one\" data-id=\"{0}\" />", formObject.Id);

                Literal ltrText = (Literal)e.Item.FindControl("ltrText");
                // These three types match the filter in PopulateQuestionList; a type outside them
                // would leave the key text unset.
                if (formObject is DropDownObject)
                {
                    ltrText.Text = formObject.ObjectKey;
                }
                else if (formObject is CheckboxesObject)
                {
                    ltrText.Text = formObject.ObjectKey;
                }
                else if (formObject is CheckedParagraphObject)
                {
                    ltrText.Text = formObject.ObjectKey;
                }

                Literal ltrType = (Literal)e.Item.FindControl("ltrType");
                // Strips every "Object" occurrence from the type name, e.g. "CheckboxesObject"
                // becomes "Checkboxes".
                ltrType.Text = formObject.ObjectType.Replace("Object", "");
            }
        }

        #region Methods

        /// <summary>
        /// Clears the dropdown first because items are rebuilt on every request.
        /// </summary>
        private void PopulateDepartmentList(List<Department> departments, List<AdministratorAssignment> assignments)
        {
            ddlDepartment.Items.Clear();

            // Only System Administrators get the "Any" entry with an empty value.
            if (currentUser.UserType == "System Administrator")
                ddlDepartment.Items.Add(new ListItem("Any", string.Empty));

            foreach (var department in departments)
            {
                // Check to see if we have assignments and if this is the one that matches
                if (currentUser.UserType == "System Administrator" || assignments.Count(x => x.Department.Id == department.Id) > 0)
                    ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
            }

            // Check the selected self
            if (selectedDepartmentId.HasValue && ddlDepartment.Items.FindByValue(selectedDepartmentId.ToString()) != null)
            {
                ddlDepartment.SelectedValue = selectedDepartmentId.Value.ToString();
            }
            else
            {
                // Otherwise the dropdown's default first item wins, e.g. "Any" for a System
                // Administrator or the first assigned department for others, and that value feeds
                // the division step.
                selectedDepartmentId = ddlDepartment.SelectedValue.ToNullableInt();
            }
        }

        private void PopulateDivisionList(List<Division> divisions, List<AdministratorAssignment> assignments)
        {
            // Clear out all items
            ddlDivision.Items.Clear();

            // The full list plus "Any" goes to System Administrators and to users whose assignment
            // covers the selected department as a whole, meaning its Division is null.
            if (
                currentUser.UserType == "System Administrator" ||
                (
                    assignments.Count(x => x.Department.Id == selectedDepartmentId && x.Division == null) > 0
                )
            )
            {
                ddlDivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (var division in divisions)
                {
                    ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                }
            }
            else
            {
                foreach (var division in divisions)
                {
                    // Other users only get divisions that appear in one of their division-level
                    // assignments.
                    if (assignments.Count(x => x.Division != null && x.Division.Id == division.Id) > 0)
                    {
                        ddlDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
                    }
                }
            }

            // Same keep-or-fallback rule as departments: an id not offered is replaced by the
            // dropdown's first item.
            if (selectedDivisionId.HasValue && ddlDivision.Items.FindByValue(selectedDivisionId.ToString()) != null)
            {
                ddlDivision.SelectedValue = selectedDivisionId.Value.ToString();
            }
            else
            {
                selectedDivisionId = ddlDivision.SelectedValue.ToNullableInt();
            }
        }

        private void PopulateSubdivisionList(List<Subdivision> subdivisions, List<AdministratorAssignment> assignments)
        {
            // Clear out all items
            ddlSubdivision.Items.Clear();

            // The full subdivision list is offered to System Administrators, to department-wide
            // assignees of the selected department and to division-wide assignees, meaning
            // Subdivision is null, of the selected division.
            if (
                currentUser.UserType == "System Administrator" ||
                (
                    assignments.Count(x => x.Department.Id == selectedDepartmentId && x.Division == null) > 0 ||
                    assignments.Count(x => x.Division != null && x.Division.Id == selectedDivisionId && x.Subdivision == null) > 0
                )
            )
            {
                // "Any" is added only when there is at least one subdivision, so a division
                // without subdivisions leaves the dropdown empty.
                if (subdivisions.Count > 0)
                    ddlSubdivision.Items.Add(new ListItem("Any", string.Empty));

                foreach (var subdivision in subdivisions)
                {
                    ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                }
            }
            else
            {
                foreach (var subdivision in subdivisions)
                {
                    // Restricted users see only subdivisions named in their own assignments.
                    if (assignments.Count(x => x.Subdivision != null && x.Subdivision.Id == subdivision.Id) > 0)
                    {
                        ddlSubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
                    }
                }
            }

            if (selectedSubdivisionId.HasValue && ddlSubdivision.Items.FindByValue(selectedSubdivisionId.ToString()) != null)
            {
                ddlSubdivision.SelectedValue = selectedSubdivisionId.Value.ToString();
            }
            else
            {
                // Falls back to the first item, which is "Any" or empty when the user has full
                // access.
                selectedSubdivisionId = ddlSubdivision.SelectedValue.ToNullableInt();
            }
        }

        /// <summary>
        /// Builds the evaluation dropdown for one department; the "year" request value is in fact
        /// an evaluation Id, not a year.
        /// </summary>
        private void PopulateYearList(int departmentId)
        {
            var evalRepository = new EvaluationRepository();
            var evaluations = evalRepository.EvaluationsForDepartment(departmentId);

            // Sort by year on the client side
            evaluations.Sort((x, y) => y.Year.Value.CompareTo(x.Year.Value));

            ddlYear.Items.Clear();
            // The leading blank entry lets index 1 be the newest evaluation.
            ddlYear.Items.Add(new ListItem(string.Empty, string.Empty));

            foreach (var evaluation in evaluations)
            {
                // Display text is the year and review type joined by " - ", while the value is the
                // evaluation Id.
                ddlYear.Items.Add(new ListItem(evaluation.Year.Value.ToString() + " - " + evaluation.ReviewType, evaluation.Id.ToString()));
            }

            if (selectedEvaluationId.HasValue && ddlYear.Items.FindByValue(selectedEvaluationId.Value.ToString()) != null)
            {
                ddlYear.SelectedValue = selectedEvaluationId.Value.ToString();
            }
            else
            {
                // A requested evaluation not in this department is discarded; the newest one at
                // index 1 is chosen instead, or none when only the blank entry exists.
                selectedEvaluationId = null;

                if (ddlYear.Items.Count > 1)
                {
                    // Select the secondary year which is a real year typically
                    ddlYear.SelectedIndex = 1;
                    selectedEvaluationId = FormValue.ToNullableInt(ddlYear.SelectedValue);
                }
            }
        }

        private void PopulateQuestionList(int evaluationId)
        {
            var evalRepository = new EvaluationRepository();
            Evaluation evaluation = evalRepository.GetById(evaluationId);

            // Only drop-down, checkbox and checked-paragraph objects are offered as quantifiable
            // questions.
            rptFormObjects.DataSource = evaluation.FormObjects.Where(x => x.ObjectType == "DropDownObject" || x.ObjectType == "CheckboxesObject" || x.ObjectType == "CheckedParagraphObject");
            rptFormObjects.DataBind();

            // The run button stays hidden as OnLoad set it unless the evaluation has form objects.
            if (evaluation.FormObjects.Count > 0)
            {
                // Show the repeater of form objects
                rptFormObjects.Visible = true;

                // Show the run button
                pnlRunButton.Visible = true;
            }
        }
        #endregion
    }
}
