/*
 * Answers a post carrying one serialized form object by rendering that object's settings control.
 * The posted JSON is turned back into a typed form object, and a user control is loaded from a
 * path built from its ObjectType. The matching branch hands the object to the control as its
 * ViewModel before the control is placed on the page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Forms.Partials;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms
{
    public partial class RenderSettings : Page
    {
        protected override void OnLoad(System.EventArgs e)
        {
            var formObject = FormObjectHelper.DeserializeFromJson(Request.Form["formObject"]);
            // Every "Object" in ObjectType is removed to name the control, e.g. "DropDownObject"
            // loads "~/Admin/Evaluations/Partials/DropDownSettings.ascx"; the cast below assumes
            // this control is the matching settings class.
            Control settingsControl = LoadControl(string.Format("~/Admin/Evaluations/Partials/{0}Settings.ascx", formObject.ObjectType.Replace("Object", "")));
            
            // Each branch pairs an object type with its settings control type; a type with no
            // branch still gets its control added, but with no ViewModel set.
            if (formObject is SingleLineTextObject)
            {
                ((SingleLineTextSettings)settingsControl).ViewModel = (SingleLineTextObject)formObject;
            } 
            else if (formObject is EmailAddressObject)
            {
                ((EmailAddressSettings)settingsControl).ViewModel = (EmailAddressObject)formObject;
            } 
            else if (formObject is ParagraphTextObject)
            {
                ((ParagraphTextSettings)settingsControl).ViewModel = (ParagraphTextObject)formObject;
            } 
            else if (formObject is CheckboxesObject)
            {
                ((CheckboxesSettings)settingsControl).ViewModel = (CheckboxesObject)formObject;   
            }
            else if (formObject is DropDownObject)
            {
                ((DropDownSettings)settingsControl).ViewModel = (DropDownObject)formObject;     
            }
            else if (formObject is TableObject)
            {
                ((TableSettings)settingsControl).ViewModel = (TableObject)formObject;
            }
            else if (formObject is CheckedParagraphObject)
            {
                ((CheckedParagraphSettings)settingsControl).ViewModel = (CheckedParagraphObject)formObject;
            }
            else if (formObject is FileUploadObject)
            {
                ((FileUploadSettings)settingsControl).ViewModel = (FileUploadObject)formObject;
            }
            else if (formObject is PredefinedTextObject)
            {
                ((PredefinedTextSettings)settingsControl).ViewModel = (PredefinedTextObject)formObject;
            }
            else if (formObject is LineBreakObject)
            {
                ((LineBreakSettings)settingsControl).ViewModel = (LineBreakObject)formObject;
            }
            else if (formObject is SeparatorObject)
            {
                ((SeparatorSettings)settingsControl).ViewModel = (SeparatorObject)formObject;
            }
            else if (formObject is FileDownloadObject)
            {
                ((FileDownloadSettings)settingsControl).ViewModel = (FileDownloadObject)formObject;
            }

            // The control is added only after ViewModel is set, because adding it to the page
            // makes it catch up on the Init and Load stages, which may read the ViewModel.
            this.phSettingsControl.Controls.Add(settingsControl);
        }
    }
}
