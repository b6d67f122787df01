/*
 * Renders an email address field in one of three modes, chosen by Mode from the base class.
 * SetFormObject assigns the view model, and OnInit then builds either the Build-mode designer
 * markup, a read-only View panel, or an Edit text box named "Field" plus the field Id.
 * ParseSubmittedValue later finds that posted text by the same name suffix and wraps it, together
 * with the evaluation and field, in a ResponseValue.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public partial class EmailAddressView : SingleFieldFormObjectViewBase
    {
        #region properties

        private EmailAddressObject viewModel;
        public EmailAddressObject ViewModel
        {
            get { return this.viewModel; }
            set { this.viewModel = value; }
        }
        
        #endregion

        /// <summary>
        /// Objects of any other type are ignored and leave the current ViewModel in place.
        /// </summary>
        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is EmailAddressObject)
            {
                ViewModel = (EmailAddressObject)formObject;
            }
        }

        /// <summary>
        /// StringValue is null when no posted key ends with "Field" plus the field Id, for example
        /// when the text box was not rendered.
        /// </summary>
        public override ResponseValue ParseSubmittedValue()
        {
            return new ResponseValue()
            {
                Evaluation = this.ViewModel.Evaluation,
                Object = this.ViewModel,
                Field = this.ViewModel.Field,
                StringValue = FormFieldHelper.GetValueByFieldId(this.ViewModel.Field.Id, Request.Form)
            };
        }

        protected override void OnInit(EventArgs e)
        {
            // Show Add/Modify markup
            if (Mode == FormObjectMode.Build)
            {
                // render individual fields for building
                string markup = ViewModel.Field.FormBuilderMarkup();
                Literal output = new Literal();
                output.Text = markup;
                phField.Controls.Add(output);
            }
            else if(Mode == FormObjectMode.View)
            {
                Panel fieldContainer = new Panel();
                // The width property is given a px unit, e.g. 250 becomes width 250px.
                fieldContainer.Style.Add("width", this.ViewModel.Field.Properties.Width.ToString() + "px");

                if (SubmittedValue != null)
                {
                    Literal lit = new Literal();
                    // The saved text is HTML-encoded so it displays literally.
                    lit.Text = HttpUtility.HtmlEncode(SubmittedValue.StringValue);
                    fieldContainer.Controls.Add(lit);
                }

                phField.Controls.Add(fieldContainer);

                // hide empty
                if (!ViewModel.Properties.ShowWhenEmpty && SubmittedValue == null)
                {
                    // Hides the whole control, label included, when there is no saved value and
                    // ShowWhenEmpty is off.
                    this.Visible = false;
                }
                if (SubmittedValue == null)
                {
                    // Hides only the value area when there is no saved value, so the label still
                    // shows when ShowWhenEmpty is on. A saved empty string is a non-null value and
                    // still counts as present.
                    this.phField.Visible = false;
                }
            }
            else if(Mode == FormObjectMode.Edit)
            {
                TextBox txt = new TextBox();
                // This Id gives the posted form key its "Field" plus Id ending, which
                // FormFieldHelper.GetValueByFieldId matches in ParseSubmittedValue.
                txt.ID = "Field" + this.ViewModel.Field.Id;
                txt.Style.Add("width", this.ViewModel.Field.Properties.Width.ToString());
                if (SubmittedValue != null)
                {
                    txt.Text = this.SubmittedValue.StringValue;
                }
                phField.Controls.Add(txt);
            }
        }

        protected string RequiredIndicatorMarkup()
        {
            string output = string.Empty;
            if (ViewModel.Properties.Required)
            {
                // Only required fields get the asterisk span; otherwise the result is an empty
                // string.
                output += "<span class=\"required-indicator\">*</span>";
            }
            return output;
        }

        protected string ObjectBoxStyles()
        {
            string output = string.Empty;
            // For example, LeftMargin 10 and BottomMargin 5 give "margin-left: 10px;
            // margin-bottom: 5px;".
            output = string.Format("margin-left: {0}px; margin-bottom: {1}px;", this.ViewModel.Properties.LeftMargin, this.ViewModel.Properties.BottomMargin);
            return output;
        }

        protected string LabelStyles()
        {
            string output = string.Empty;
            // For example, LabelWidth 120 gives "width: 120px;".
            output = string.Format("width: {0}px;", this.ViewModel.Properties.LabelWidth);
            return output;
        }
    }
}
