/*
 * Renders a checked paragraph form object, made of a checkbox and a text area, in one of three
 * modes. Build mode shows designer markup; View mode shows the stored answer read-only; Edit mode
 * creates live CheckBox and TextBox controls. SetFormObject must assign ViewModel before OnInit
 * runs, because OnInit and the style helpers dereference it. In View and Edit, the stored answers
 * are found in SubmittedValues by the field keys "checkbox" and "textarea". ParseSubmittedValues
 * turns the posted form fields back into two ResponseValues.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Forms.Partials
{
    public partial class CheckedParagraphView : MultipleFieldFormObjectViewBase
    {
        public CheckedParagraphObject ViewModel { get; set; }

        public override void SetFormObject(IFormObject formObject)
        {
            // Objects of any other type are ignored and ViewModel keeps its previous value.
            if (formObject is CheckedParagraphObject)
            {
                ViewModel = (CheckedParagraphObject)formObject;
            }
        }

        public override List<ResponseValue> ParseSubmittedValues()
        {
            List<ResponseValue> values = new List<ResponseValue>();
            // Both raw values are read from the posted form by the ids of the two fields.
            string rawCheckBoxValue = FormFieldHelper.GetValueByFieldId(ViewModel.Checkbox.Id, Request.Form);
            string rawTextAreaValue = FormFieldHelper.GetValueByFieldId(ViewModel.TextArea.Id, Request.Form);

            ResponseValue checkBoxValue = new ResponseValue();
            checkBoxValue.Evaluation = ViewModel.Evaluation;
            checkBoxValue.Object = ViewModel;
            checkBoxValue.Field = ViewModel.Checkbox;
            // The checkbox is stored as checked when it was ticked, and also when the text area
            // has content (see EvalCheckBoxValue).
            checkBoxValue.BoolValue = EvalCheckBoxValue(rawCheckBoxValue, rawTextAreaValue);
            // When checked, the checkbox's label text is saved as its string value; otherwise an
            // empty string is saved.
            checkBoxValue.StringValue = (checkBoxValue.BoolValue.Value) ? ViewModel.Checkbox.Properties.LabelText : string.Empty;
            values.Add(checkBoxValue);

            ResponseValue textAreaValue = new ResponseValue();
            textAreaValue.Evaluation = ViewModel.Evaluation;
            textAreaValue.Object = ViewModel;
            textAreaValue.Field = ViewModel.TextArea;
            // The text is HTML-decoded before storage, for example "&lt;b&gt;" becomes "<b>". View
            // mode encodes it again on output.
            textAreaValue.StringValue = System.Web.HttpUtility.HtmlDecode(rawTextAreaValue);
            values.Add(textAreaValue);
                        
            return values;
        }

        protected override void OnInit(EventArgs e)
        {
            string fieldMarkup;

            // Build mode wraps each field's builder markup in its own div and hides the script
            // placeholder.
            if (Mode == FormObjectMode.Build)
            {
                phField.Controls.Add(new Literal() { Text = "<div>" });
                fieldMarkup = this.ViewModel.Checkbox.FormBuilderMarkup();
                phField.Controls.Add(new Literal() { Text = fieldMarkup });
                phField.Controls.Add(new Literal() { Text = "</div>" });
                phField.Controls.Add(new Literal() { Text = "<div>" });
                string textareaMarkup = this.ViewModel.TextArea.FormBuilderMarkup();
                phField.Controls.Add(new Literal() { Text = textareaMarkup });
                phField.Controls.Add(new Literal() { Text = "</div>" });
                phScripts.Visible = false;
            }
            else 
            {
                if (Mode == FormObjectMode.View)
                {
                    Panel panel1 = new Panel();
                    // Both panels take their width from the text area's Width property, so the
                    // checkbox line lines up with the text below it.
                    panel1.Style.Add("width", ViewModel.TextArea.Properties.Width.ToString() + "px");
                    
                    Panel panel2 = new Panel();
                    panel2.Style.Add("width", ViewModel.TextArea.Properties.Width.ToString() + "px");

                    // Find returns null when no value was stored. CheckBoxIsChecked and
                    // TextAreaHasText treat null as unchecked and empty.
                    ResponseValue rvCheckBox = SubmittedValues.Find(x => x.Field.Key == "checkbox");
                    ResponseValue rvTextArea = SubmittedValues.Find(x => x.Field.Key == "textarea");

                    // The {0} placeholder receives a checked or unchecked CSS class, so the
                    // checkbox state is shown with styling rather than a live input.
                    fieldMarkup = "<label class=\"checkbox {0}\">" + this.ViewModel.Checkbox.Properties.LabelText + "</label>";
                    if (CheckBoxIsChecked(rvCheckBox))
                        fieldMarkup = string.Format(fieldMarkup, "checkbox-field-checked");
                    else
                        fieldMarkup = string.Format(fieldMarkup, "checkbox-field-unchecked");

                    panel1.Controls.Add(new Literal() { Text = fieldMarkup });
                    phField.Controls.Add(panel1);

                    if (rvTextArea != null)
                    {
                        Literal ltrTextArea = new Literal();
                        // Encoded here because ParseSubmittedValues stored the decoded text.
                        ltrTextArea.Text = HttpUtility.HtmlEncode(rvTextArea.StringValue);
                        panel2.Controls.Add(ltrTextArea);
                    }

                    phField.Controls.Add(panel2);

                    //Hide if empty:
                    if (!ViewModel.Properties.ShowWhenEmpty && !CheckBoxIsChecked(rvCheckBox) && !TextAreaHasText(rvTextArea))
                    {
                        // The whole control is hidden only when ShowWhenEmpty is off and the
                        // checkbox and text area are both empty.
                        this.Visible = false;
                    }

                    //Hide fields if empty
                    if (!CheckBoxIsChecked(rvCheckBox) && !TextAreaHasText(rvTextArea))
                    {
                        // When both are empty the field area is hidden even if ShowWhenEmpty keeps
                        // the control visible, so the rest of the control still shows without
                        // empty fields.
                        phField.Visible = false;
                    }
                    phScripts.Visible = false;
                }
                else if (Mode == FormObjectMode.Edit)
                {
                    CheckBox cbx = new CheckBox();
                    // The control ID is "Field" followed by the field Id, for example "Field7" for
                    // Id 7.
                    cbx.ID = "Field" + this.ViewModel.Checkbox.Id;
                    cbx.Text = this.ViewModel.Checkbox.Properties.LabelText;
                    ResponseValue rvcb = SubmittedValues.Find(x => x.Field.Key == "checkbox");
                    
                    if (CheckBoxIsChecked(rvcb))
                    {
                        cbx.Checked = true;
                    }
                    phField.Controls.Add(cbx);

                    TextBox txt = new TextBox();
                    txt.ID = "Field" + this.ViewModel.TextArea.Id;                    
                    txt.TextMode = TextBoxMode.MultiLine;
                    txt.Style.Add("width", this.ViewModel.TextArea.Properties.Width.ToString() + "px");
                    txt.Style.Add("height", this.ViewModel.TextArea.Properties.Height.ToString() + "px");
                    ResponseValue rvta = SubmittedValues.Find(x => x.Field.Key == "textarea");
                    if (TextAreaHasText(rvta))
                    {
                        txt.Text = rvta.StringValue;
                    }

                    phField.Controls.Add(txt);
                    // Writes the text box's generated ClientID into ltrTextAreaId, so the markup
                    // can refer to the rendered text area.
                    ltrTextAreaId.Text = txt. ClientID;                    
                }                
            }
        }
               
        /// <summary>
        /// Returns an asterisk span when the object is required, and an empty string otherwise.
        /// </summary>
        protected string RequiredIndicatorMarkup()
        {
            string requiredMarkup = string.Empty;

            if (this.ViewModel.Properties.Required)
            {
                requiredMarkup += "<span class=\"required-indicator\">*</span>";
            }

            return requiredMarkup;
        }

        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;
            // Example: text area Width 400, LeftMargin 10 and BottomMargin 20 give "width: 400px;
            // margin-left: 10px; margin-bottom: 20px;".
            styles = string.Format("width: {0}px; margin-left: {1}px; margin-bottom: {2}px;", ViewModel.TextArea.Properties.Width, ViewModel.Properties.LeftMargin, ViewModel.Properties.BottomMargin);
            return styles;
        }

        protected string LabelStyles()
        {
            string styles = string.Empty;
            styles = string.Format("width: {0}px;", ViewModel.Properties.LabelWidth);
            return styles;
        }

        /// <summary>
        /// Returns true when the checkbox posted "on" in any letter case, which browsers send for a
        /// ticked checkbox that has no value attribute. An unticked box is not posted, so a null
        /// value falls through to the text check. The text counts as content unless it is null,
        /// empty, or URL-decodes to exactly "&lt;br&gt;", for example "%3Cbr%3E".
        /// </summary>
        private bool EvalCheckBoxValue(string rawCheckBoxValue, string rawTextAreaValue)
        {
            if (rawCheckBoxValue != null && rawCheckBoxValue.ToLower() == "on")
                return true;
            else
            {
                string decodedTextAreaValue = Server.UrlDecode(rawTextAreaValue);

                if (!string.IsNullOrEmpty(rawTextAreaValue) && decodedTextAreaValue != "<br>")
                    return true;
                else
                    return false;
                
            }
        }

        private bool CheckBoxIsChecked(ResponseValue checkBoxValue)
        {
            // A missing value, or one with no BoolValue, counts as unchecked.
            return (checkBoxValue != null && checkBoxValue.BoolValue.HasValue) ? checkBoxValue.BoolValue.Value : false;
        }

        private bool TextAreaHasText(ResponseValue textAreaValue)
        {            
            // Only an exact "<br>" counts as empty markup. "<br/>" or surrounding spaces count as
            // text.
            return (textAreaValue != null && !string.IsNullOrEmpty(textAreaValue.StringValue) && textAreaValue.StringValue != "<br>");
        }
    }
}
