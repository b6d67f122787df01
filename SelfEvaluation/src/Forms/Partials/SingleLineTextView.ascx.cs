/*
 * Renders one single-line text field in build, view or edit mode and reads its posted value back.
 * A form object passed to SetFormObject becomes the view model that every other member reads.
 * OnInit builds the child controls for the current Mode. ParseSubmittedValue later turns the
 * posted text into a ResponseValue for the same evaluation and field. The markup calls the style
 * helpers to lay out the label and the box.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Mappings;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
    public class SingleLineTextView : SingleFieldFormObjectViewBase
    {
        protected PlaceHolder phField;
        private SingleLineTextObject _viewModel;

        public SingleLineTextObject ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; }
        }

        /// <summary>
        /// Any other form object type is ignored, leaving ViewModel unchanged, so it must be called
        /// with a SingleLineTextObject before OnInit.
        /// </summary>
        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is SingleLineTextObject)
            {
                ViewModel = (SingleLineTextObject)formObject;
            }
        }

        public override ResponseValue ParseSubmittedValue()
        {
            return new ResponseValue
            {
                Evaluation = ViewModel.Evaluation,
                Object = ViewModel,
                Field = ViewModel.Field,
                StringValue = FormFieldHelper.GetValueByFieldId(ViewModel.Field.Id, Request.Form)
            };
        }

        /// <summary>
        /// Controls are created in Init so that they exist before postback data is loaded into
        /// them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            switch (Mode)
            {
                case FormObjectMode.Build:
                    // Builder markup is added as it is, without encoding.
                    string markup = ViewModel.Field.FormBuilderMarkup();
                    Literal ltr = new Literal();
                    ltr.Text = markup;
                    phField.Controls.Add(ltr);
                    break;

                case FormObjectMode.View:
                    Panel panel = new Panel();
                    // Width is a number of pixels, for example 200 gives "200px".
                    panel.Style.Add("width", (ViewModel.Field.Properties.Width).ToString() + "px");

                    if (SubmittedValue != null)
                    {
                        Literal literal = new Literal();
                        // The stored answer is HTML-encoded so it is shown as text.
                        literal.Text = HttpUtility.HtmlEncode(SubmittedValue.StringValue);
                        panel.Controls.Add(literal);

                    }
                    phField.Controls.Add(panel);

                    // With no answer, the whole control is hidden unless ShowWhenEmpty is set. If
                    // it stays visible, only the empty field area below is hidden.
                    if (!ViewModel.Properties.ShowWhenEmpty && SubmittedValue == null)
                        Visible = false;

                    if (SubmittedValue == null)
                        phField.Visible = false;

                    break;
                case FormObjectMode.Edit:
                    TextBox tb = new TextBox();
                    // The text box ID is built from the field id, so each field on the form gets a
                    // distinct control.
                    tb.ID = "Field" + ViewModel.Field.Id;
                    tb.Style.Add("width", ViewModel.Field.Properties.Width.ToString());

                    if (SubmittedValue != null)
                        tb.Text = SubmittedValue.StringValue;

                    phField.Controls.Add(tb);
                    break;
            }
        }

        /// <summary>
        /// Returns a red-asterisk span for required fields and an empty string otherwise.
        /// </summary>
        protected string RequiredIndicatorMarkup()
        {
            string markup = string.Empty;

            if (ViewModel.Properties.Required)
            {
                markup += "<span class=\"required-indicator\">*</span>";
            }

            return markup;
        }

        /// <summary>
        /// For example, LeftMargin 10 and BottomMargin 5 give "margin-left: 10px; margin-bottom:
        /// 5px;".
        /// </summary>
        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;

            styles = string.Format("margin-left: {0}px; margin-bottom: {1}px;", ViewModel.Properties.LeftMargin, ViewModel.Properties.BottomMargin);

            return styles;
        }

        /// <summary>
        /// For example, LabelWidth 120 gives "width: 120px;".
        /// </summary>
        protected string LabelStyles()
        {
            string styles = string.Empty;

            styles = string.Format("width: {0}px;", ViewModel.Properties.LabelWidth);

            return styles;
        }
    }
}
