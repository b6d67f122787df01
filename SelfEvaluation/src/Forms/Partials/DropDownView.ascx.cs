/*
 * Shows one drop-down form field in one of three modes: builder markup, a read-only display of a
 * submitted answer, or an editable list. SetFormObject must supply the DropDownObject, and the
 * base class's Mode and SubmittedValue must be set before OnInit builds the child controls into
 * phField. On post-back, ParseSubmittedValue reads the posted choice id back into a ResponseValue.
 * The three style helpers turn the object's layout properties into inline CSS.
 */
using System.Linq;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public partial class DropDownView : SingleFieldFormObjectViewBase
    {
        public DropDownObject ViewModel { get; set; }

        /// <summary>
        /// Any other form object type is ignored and leaves ViewModel as it was.
        /// </summary>
        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is DropDownObject)
            {
                this.ViewModel = (DropDownObject) formObject;
            }
        }

        public override ResponseValue ParseSubmittedValue()
        {
            ResponseValue responseValue = new ResponseValue();

            // Get the Value
            var choiceId = FormFieldHelper.GetValueByFieldId(this.ViewModel.Field.Id, this.Request.Form).ToNullableInt();
            // When no choice has the parsed id, choice stays null and so does StringValue;
            // otherwise StringValue copies the choice's text.
            var choice = this.ViewModel.Field.Choices.FirstOrDefault(x => x.Id == choiceId);

            // Set the SubmittedValue
            responseValue.Evaluation = this.ViewModel.Evaluation;
            responseValue.Object = this.ViewModel;
            responseValue.Field = this.ViewModel.Field;
            responseValue.Choice = choice;
            responseValue.StringValue = choice != null ? choice.Text : null;

            return responseValue;
        }

        protected override void OnInit(System.EventArgs e)
        {
            if (this.Mode == FormObjectMode.Build)
            {
                var markup = this.ViewModel.Field.FormBuilderMarkup();

                var literal = new Literal();
                literal.Text = markup;

                this.phField.Controls.Add(literal);
            }
            else if (this.Mode == FormObjectMode.View)
            {
                var panel = new Panel();


                // Width is a pixel count, so a width of 200 becomes the CSS value "200px".
                panel.Style.Add("width", this.ViewModel.Field.Properties.Width.ToString() + "px");

                if (SubmittedValue != null)
                {
                    var literal = new Literal();
                    literal.Text = SubmittedValue.StringValue;
                    panel.Controls.Add(literal);
                }

                this.phField.Controls.Add(panel);

                //if there is no response from the user and the property 'ShowWhenEmpty' is false, do not show this object at all
                if (!this.ViewModel.Properties.ShowWhenEmpty && this.SubmittedValue == null)
                {
                    this.Visible = false;
                }

                //hide field when for any reason the value is not submitted
                if (this.SubmittedValue == null)
                {
                    this.phField.Visible = false;
                }

            }
            else if (this.Mode == FormObjectMode.Edit)
            {
                var dropdown = new DropDownList();
                // The ID is built from the field id, the same id that ParseSubmittedValue passes
                // to FormFieldHelper.GetValueByFieldId to read the post.
                dropdown.ID = "Field" + this.ViewModel.Field.Id;
                dropdown.Style.Add("width", this.ViewModel.Field.Properties.Width.ToString() + "px");

                // Inactive choices are left out, except the one already saved, so an old answer
                // still appears in the list and can stay selected.
                foreach (var choice in this.ViewModel.Field.Choices.Where(c => c.Active || (SubmittedValue != null && SubmittedValue.Choice != null && c.Id == SubmittedValue.Choice.Id)))
                {
                    dropdown.Items.Add(new ListItem(choice.Text, choice.Id.ToString()));
                }

                if (SubmittedValue != null && SubmittedValue.Choice != null)
                {
                    // Runs after the items are added, so the saved choice id is present in the
                    // list.
                    dropdown.SelectedValue = SubmittedValue.Choice.Id.ToString();
                }

                this.phField.Controls.Add(dropdown);
            }
        }

        /// <summary>
        /// Returns an asterisk span only for required objects; otherwise it returns an empty
        /// string.
        /// </summary>
        protected string RequiredIndicatorMarkup()
        {
            string result = string.Empty;

            if (this.ViewModel.Properties.Required)
            {
                result += @"<span class=""required-indicator"">*</span>";
            }

            return result;
        }

        protected string ObjectBoxStyles()
        {
            string result = string.Empty;

            // LeftMargin 10 and BottomMargin 5 give "margin-left: 10px; margin-bottom: 5px;".
            result = string.Format("margin-left: {0}px; margin-bottom: {1}px;", this.ViewModel.Properties.LeftMargin,
                                   this.ViewModel.Properties.BottomMargin);

            return result;
        }

        protected string LabelStyles()
        {
            string result = string.Empty;

            result = string.Format("width: {0}px;", this.ViewModel.Properties.LabelWidth);

            return result;
        }
    }
}
