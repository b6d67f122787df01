/*
 * Base user control for static form object views. It holds the display Mode, and its SetFormObject
 * does nothing until a subclass overrides it to take its object.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using HtmlAgilityPack;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Forms.Partials
{
	public class StaticFormObjectViewBase : System.Web.UI.UserControl, IFormObjectView
	{
		public FormObjectMode Mode { get; set; }

		public StaticFormObjectViewBase()
		{
		}

		public virtual void SetFormObject(IFormObject formObject)
		{
		}
	}
}
