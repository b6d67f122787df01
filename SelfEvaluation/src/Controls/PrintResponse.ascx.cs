/*
 * Builds a read-only, printable view of one submitted evaluation response. OnInit looks up the
 * current user's (or alias's) privileges for the response, loads one view partial per form object
 * in Position order and feeds it the matching submitted values, then either hides the comment
 * sections or configures them and an assessments panel from those privileges. OnLoad fills the
 * header labels from the response's user and affiliation fields. CurrentUser and Response must be
 * set before OnInit; Evaluation is read only when FormObjects is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Controls
{
    public class PrintResponse : System.Web.UI.UserControl
    {
        protected Literal ltrPageTitle;
        protected PlaceHolder phAuthorizationError;
        protected PlaceHolder phPageContent;
        protected Label lblUsername;
        protected Label lblDisplayName;
        protected Label lblHospitalTitle;
        protected Label lblHospitalEffectiveDate;
        protected Label lblMedicalSchoolTitle;
        protected Label lblMedicalSchoolEffectiveDate;
        protected Label lblDivision;
        protected Label lblSubdivision;
        protected Label lblClinicalDivision;
        protected PlaceHolder phFormObjects;
        protected Comments downwardComments;
        protected Comments upwardComments;
        protected PlaceHolder phAssessments;
        
        #region Properties

        public User CurrentUser { get; set; }
        public Response Response { get; set; }
        public Evaluation Evaluation { get; set; }
        /// <summary>
        /// When non-empty, this subset replaces the evaluation's full form object list and also
        /// suppresses the comment and assessment sections.
        /// </summary>
        public List<FormObjectBase> FormObjects { get; set; }
        public string PageTitle { get; set; }

        #endregion

        #region Event Handlers
        protected override void OnInit(EventArgs e)
        {
            var privilegeManager = Plugins.PluginLoader.GetPrivilegeManagerPlugin();

            var responsePrivileges = privilegeManager.GetUserPrivilegesForResponse(this.CurrentUser.AliasOrSelf, Response);

            ltrPageTitle.Text = PageTitle;

            phFormObjects.Controls.Clear();
            // For example, objects at positions 3, 1, 2 are rendered 1, 2, 3; a null or empty
            // FormObjects falls back to every object of Evaluation.
            List<FormObjectBase> displayedEvalObjects = FormObjects != null && FormObjects.Count > 0
                ? FormObjects.OrderBy(x => x.Position).ToList()
                : Evaluation.FormObjects.OrderBy(x => x.Position).ToList();
            // Each pass loads the partial whose path is the object type with every "Object"
            // substring removed, so "TableObject" loads
            // ~/Admin/Evaluations/Partials/TableView.ascx, and puts it in view mode.
            foreach (FormObjectBase formObject in displayedEvalObjects)
            {
                var serializerType = Helpers.FormObjectHelper.GetFormObjectTypeFromString(formObject.ObjectType);

                //purposely create a new instance of each control for each form object even if they are either the same form object (weight vs. no weight), this is needed 
                //so that the information in the controls can be saved correctly.
                var include = LoadControl(string.Format("~/Admin/Evaluations/Partials/{0}View.ascx", formObject.ObjectType.Replace("Object", "")));
                ((Forms.Partials.IFormObjectView)include).Mode = FormObjectMode.View;
                ((Forms.Partials.IFormObjectView)include).SetFormObject((IFormObject)formObject);

                // Single-field objects get the first response value whose object Id matches, or
                // null if none was submitted; multiple-field objects get all matching values,
                // possibly an empty list.
                if (formObject is ISingleFieldFormObject)
                {
                    var cntrl = (Forms.Partials.SingleFieldFormObjectViewBase)include;
                    cntrl.SubmittedValue = Response.ResponseValues.Where(x => x.Object.Id == formObject.Id).FirstOrDefault();
                }
                else if (formObject is IMultipleFieldFormObject)
                {
                    var cntrl = (Forms.Partials.MultipleFieldFormObjectViewBase)include;
                    cntrl.SubmittedValues = Response.ResponseValues.Where(x => x.Object.Id == formObject.Id).ToList();
                }

                phFormObjects.Controls.Add(include);
            }
          
            // Privileges are checked only after the partials are built, so the controls still
            // exist but all page content is hidden behind the authorization message.
            if (!responsePrivileges.Has(ResponsePrivilege.View))
            {
                phAuthorizationError.Visible = true;
                phPageContent.Visible = false;
            }

            if (FormObjects != null && FormObjects.Count > 0)
            {
                this.downwardComments.Visible = false;
                this.upwardComments.Visible = false;
            }
            else
            {
                // Comments are never writable on this print view; each direction's visibility
                // follows its own view privilege.
                downwardComments.CanComment = false;
                downwardComments.CanViewComments = responsePrivileges.Has(ResponsePrivilege.ViewDownwardComments);
                downwardComments.Response = this.Response;
                downwardComments.CurrentUser = this.CurrentUser;
                downwardComments.Direction = CommentDirection.Down;

                upwardComments.CanComment = false;
                upwardComments.CanViewComments = responsePrivileges.Has(ResponsePrivilege.ViewUpwardComments);
                upwardComments.Response = this.Response;
                upwardComments.CurrentUser = this.CurrentUser;
                upwardComments.Direction = CommentDirection.Up;

                // The panel is created during OnInit with a fixed ID so its child control IDs stay
                // stable across requests, and it is read-only like the comments.
                AssessmentsPanel assessmentPanel = (AssessmentsPanel)Page.LoadControl("~/Controls/AssessmentsPanel.ascx");
                assessmentPanel.ID = "assessmentsPanel";
                assessmentPanel.Response = this.Response;
                assessmentPanel.User = this.CurrentUser.AliasOrSelf;
                assessmentPanel.CanAssess = false;
                assessmentPanel.CanViewAssessments = responsePrivileges.Has(ResponsePrivilege.ViewAssessments);

                phAssessments.Controls.Add(assessmentPanel);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            lblUsername.Text = Response.User.Login;
            lblDisplayName.Text = Response.User.DisplayName;
            lblHospitalTitle.Text = Response.HospitalTitle;
            // A missing effective date shows as blank; a present one is formatted as two-digit
            // month and day with a four-digit year.
            lblHospitalEffectiveDate.Text = Response.HospitalEffectiveDate.HasValue ? Response.HospitalEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
            lblMedicalSchoolTitle.Text = Response.MedicalSchoolTitle;
            lblMedicalSchoolEffectiveDate.Text = Response.MedicalSchoolEffectiveDate.HasValue ? Response.MedicalSchoolEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
            lblDivision.Text = Response.Division;
            lblSubdivision.Text = Response.Subdivision;
            lblClinicalDivision.Text = Response.ClinicalDivision;             
        }

        #endregion
    }
}
