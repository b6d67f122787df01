/*
 * User control that shows and collects the Oppe compliance answers stored on one domain Response
 * entity. The host must assign Response, CurrentUser, Direction and the two permission flags
 * before this control's Load event. Page_Load then fills the inputs from the stored answers on the
 * first request only, and decides whether the control is hidden, read-only or editable. The
 * read-only properties turn the posted inputs back into values, giving null for each question left
 * unanswered.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Controls
{
    public class OppeCompliance : System.Web.UI.UserControl
    {
        protected RadioButton rbClinicalCredentialsYes;
        protected RadioButton rbClinicalCredentialsNo;
        protected RadioButton rbQualityAssessedYes;
        protected RadioButton rbQualityAssessedNo;
        protected DropDownList ddlIssuesDiscussed;
        protected TextBox tbComments;
        protected TextBox tbOppeReviewer;
        protected TextBox tbOppeReviewDate;

        /// <summary>
        /// This property hides the inherited HTTP Response within this class, so this.Response here
        /// always means the domain entity.
        /// </summary>
        public SelfEvaluation.Domain.Entities.Response Response { get; set; }
        public SelfEvaluation.Domain.Entities.User CurrentUser { get; set; }
        public SelfEvaluation.Domain.Entities.CommentDirection Direction { get; set; }
        public bool CanDocumentCompliance { get; set; }
        public bool CanViewCompliance { get; set; }

        public bool? ClinicalCredentials
        {
            get
            {
                // If neither radio button is checked the result is null, which keeps an unanswered
                // question distinct from No.
                if (this.rbClinicalCredentialsYes.Checked) return true;
                else if (this.rbClinicalCredentialsNo.Checked) return false;
                else return null;
            }
        }
        public bool? QualityAssessed
        {
            get
            {
                if (this.rbQualityAssessedYes.Checked) return true;
                else if (this.rbQualityAssessedNo.Checked) return false;
                else return null;
            }
        }
        public bool? IssuesDiscussed
        {
            get
            {
                // Only the exact values "Yes" and "No" map to true and false; any other selected
                // value gives null.
                if (this.ddlIssuesDiscussed.SelectedValue == "Yes") return true;
                else if (this.ddlIssuesDiscussed.SelectedValue == "No") return false;
                else return null;
            }
        }
        public string Comments
        {
            get { return this.tbComments.Text; }
        }
        public string Reviewer
        {
            get { return this.tbOppeReviewer.Text; }
        }
        public DateTime? ReviewDate
        {
            get { return this.tbOppeReviewDate.Text.ToNullableDateTime(); }
        }


        // Initializers
        public OppeCompliance()
        {
            this.CanDocumentCompliance = false;
        }


        // Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            // The whole control is hidden when there is no Response or when the user lacks view
            // permission.
            if (this.Response != null && this.CanViewCompliance)
            {
                // Inputs are filled only on the first request, so values the user posts back are
                // not overwritten by the stored ones.
                if (!this.Page.IsPostBack)
                {
                    if (this.Response.OppeClinicalCredentials.HasValue)
                    {
                        if (this.Response.OppeClinicalCredentials.Value) this.rbClinicalCredentialsYes.Checked = true;
                        else this.rbClinicalCredentialsNo.Checked = true;
                    }
                    if (this.Response.OppeQualityAssessed.HasValue)
                    {
                        if (this.Response.OppeQualityAssessed.Value) this.rbQualityAssessedYes.Checked = true;
                        else this.rbQualityAssessedNo.Checked = true;
                    }
                    if (this.Response.OppeIssuesDiscussed.HasValue)
                    {
                        if (this.Response.OppeIssuesDiscussed.Value) this.ddlIssuesDiscussed.SelectedValue = "Yes";
                        else this.ddlIssuesDiscussed.SelectedValue = "No";
                    }
                    this.tbComments.Text = this.Response.OppeComments;
                    this.tbOppeReviewer.Text = this.Response.OppeReviewer;
                    if (this.Response.OppeReviewDate.HasValue)
                    {
                        // The date is shown as a two-digit month, a two-digit day and a four-digit
                        // year. In a custom format the "/" is replaced by the current culture's
                        // date separator.
                        this.tbOppeReviewDate.Text = this.Response.OppeReviewDate.Value.ToString("MM/dd/yyyy");
                    }
                }

                if (this.CanDocumentCompliance)
                {
                }
                else
                {
                    // A user who cannot document compliance sees the answers with the
                    // clinical-credential radio buttons disabled, but only when that answer was
                    // recorded. If it was not recorded, the control is hidden.
                    if (this.Response.OppeClinicalCredentials.HasValue)
                    {
                        this.rbClinicalCredentialsYes.Enabled = false;
                        this.rbClinicalCredentialsNo.Enabled = false;
                    }
                    else
                    {
                        this.Visible = false;
                    }
                }
                
            }
            else
            {
                this.Visible = false;
            }
        }
    }
}
