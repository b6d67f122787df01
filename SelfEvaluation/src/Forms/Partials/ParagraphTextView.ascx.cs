/*
 * Renders one paragraph-text form field in one of three modes: builder markup, a read-only encoded
 * paragraph, or an editable multi-line text box sized from the field's properties. SetFormObject
 * has to supply the ParagraphTextObject before OnInit runs, since every mode reads ViewModel
 * there. ParseSubmittedValue later turns the posted text back into a ResponseValue. The style
 * helpers supply inline CSS for the markup.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Forms.Partials
{
    public partial class ParagraphTextView : SingleFieldFormObjectViewBase
    {
        private SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject viewModel;
        public SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject ViewModel
        {
            get { return this.viewModel; }
            set { this.viewModel = value; }
        }

        /// <summary>
        /// Objects of any other type are ignored, and ViewModel is left as it was.
        /// </summary>
        public override void SetFormObject(SelfEvaluation.Domain.Entities.FormObjects.IFormObject formObject)
        {
            if (formObject is SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject)
            {
                this.ViewModel = (SelfEvaluation.Domain.Entities.FormObjects.ParagraphTextObject)formObject;
            }
        }

        /// <summary>
        /// Looks up the posted text by the field's id through FormFieldHelper and HTML-decodes it,
        /// then ties the value to the evaluation, object and field of the view model.
        /// </summary>
        public override Domain.Entities.ResponseValue ParseSubmittedValue()
        {
            return new Domain.Entities.ResponseValue()
            {
                Evaluation = this.ViewModel.Evaluation,
                Object = this.ViewModel,
                Field = this.ViewModel.Field,
                StringValue = HttpUtility.HtmlDecode(FormFieldHelper.GetValueByFieldId(this.ViewModel.Field.Id, this.Request.Form))
            };
        }

        /// <summary>
        /// Controls are created in OnInit so the edit text box exists before postback data is
        /// loaded into controls.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (this.Mode == FormObjectMode.Build)
            {
                string markup = this.ViewModel.Field.FormBuilderMarkup();
                Literal litMarkup = new Literal();
                litMarkup.Text = markup;
                this.phField.Controls.Add(litMarkup);
                this.phScripts.Visible = false;
            }
            else if (this.Mode == FormObjectMode.View)
            {
                Panel paragraph = new Panel();
                paragraph.Style.Add("width", this.ViewModel.Field.Properties.Width + "px");
                if (this.SubmittedValue != null)
                {
                    Literal ltrText = new Literal();
                    // Encode mode HTML-encodes the stored text, so any markup in the answer
                    // displays as text.
                    ltrText.Mode = LiteralMode.Encode;
                    ltrText.Text = this.SubmittedValue.StringValue;
                    paragraph.Controls.Add(ltrText);
                }

                this.phField.Controls.Add(paragraph);

                // Hides the whole control, label included, when the field is not set to show when
                // empty and the value is missing, empty or exactly "<br>".
                if (!this.ViewModel.Properties.ShowWhenEmpty && (this.SubmittedValue == null || string.IsNullOrEmpty(this.SubmittedValue.StringValue) || this.SubmittedValue.StringValue == "<br>"))
                {
                    this.Visible = false;
                }

                // Even when the control stays visible, an empty value hides just the field area
                // and leaves the label.
                if (this.SubmittedValue == null || string.IsNullOrEmpty(this.SubmittedValue.StringValue) || this.SubmittedValue.StringValue == "<br>")
                {
                    this.phField.Visible = false;
                }

                this.phScripts.Visible = false;
            }
            else if (this.Mode == FormObjectMode.Edit)
            {
                TextBox txtField = new TextBox();
                // The ID includes the field id so each paragraph field on a form gets its own
                // name. ltrTextAreaId then exposes the rendered client id to the scripts
                // placeholder, which this mode does not hide.
                txtField.ID = "Field" + this.ViewModel.Field.Id;
                txtField.TextMode = TextBoxMode.MultiLine;
                txtField.Style.Add("width", this.ViewModel.Field.Properties.Width + "px");
                txtField.Style.Add("height", this.ViewModel.Field.Properties.Height + "px");
                if (this.SubmittedValue != null)
                {
                    txtField.Text = this.SubmittedValue.StringValue;
                }

                this.phField.Controls.Add(txtField);
                this.ltrTextAreaId.Text = txtField.ClientID;
            }
        }

        protected string RequiredIndicatorMarkup()
        {
            string html = string.Empty;
            if (this.ViewModel.Properties.Required)
            {
                html += "<span class=\"required-indicator\">*</span>";
            }

            return html;
        }

        /// <summary>
        /// Example: Width 300, LeftMargin 10 and BottomMargin 5 give "width: 300px; margin-left:
        /// 10px; margin-bottom: 5px;".
        /// </summary>
        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;
            styles = String.Format("width: {0}px; margin-left: {1}px; margin-bottom: {2}px;", this.ViewModel.Field.Properties.Width, this.ViewModel.Properties.LeftMargin, this.ViewModel.Properties.BottomMargin);
            return styles;
        }

        protected string LabelStyles()
        {
            string styles = string.Empty;
            styles = String.Format("width: {0}px;", this.ViewModel.Properties.LabelWidth);
            return styles;
        }
    }
}
