/*
 * Renders one form object in build mode from the JSON posted in the formObject field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Forms.Partials;
 
namespace SelfEvaluation.Forms
{
    public class RenderObject : System.Web.UI.Page
    {
        protected override void OnLoad(System.EventArgs e)
        {
            IFormObject formObject = FormObjectHelper.DeserializeFromJson(Request.Form["formObject"]);
            // The view path is built from ObjectType with every "Object" removed; for example,
            // "LineBreakObject" loads ~/Admin/Evaluations/Partials/LineBreakView.ascx. The loaded
            // control must implement IFormObjectView, or the casts below fail.
            Control viewControl = this.LoadControl(string.Format("~/Admin/Evaluations/Partials/{0}View.ascx", formObject.ObjectType.Replace("Object", "")));
            ((IFormObjectView)viewControl).Mode = FormObjectMode.Build;
            ((IFormObjectView)viewControl).SetFormObject(formObject);
            this.Controls.Add(viewControl);
        }
    }
}
