/*
 * View for a line-break form object, which appears as a visible box only while the form is being
 * built.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using HtmlAgilityPack;

namespace SelfEvaluation.Forms.Partials
{
	public class LineBreakView : StaticFormObjectViewBase
	{
		public LineBreakObject ViewModel { get; set; }

		public override void SetFormObject(IFormObject formObject)
		{
			// Any other object type is ignored and ViewModel stays unchanged, so ObjectBoxStyles
			// needs a LineBreakObject to have been set first.
			if (formObject is LineBreakObject)
			{
				this.ViewModel = (LineBreakObject)formObject;
			}
		}

		public List<ResponseValue> ParseSubmittedValues()
		{
			List<ResponseValue> values = new List<ResponseValue>();
			return values;
		}

		protected string CssClass()
		{
			string css = "linebreak-box";
			// Build keeps the visible box, while View and Edit use the hidden class. Any other
			// mode falls back to the visible box.
			if (this.Mode == FormObjectMode.Build)
			{
				css = "linebreak-box";
			}
			else if (this.Mode == FormObjectMode.View)
			{
				css = "linebreak-box-hidden";
			}
			else if (this.Mode == FormObjectMode.Edit)
			{
				css = "linebreak-box-hidden";
			}

			return css;
		}

		protected string ObjectBoxStyles()
		{
			string css = string.Empty;
			// For example, BottomMargin 12 gives "margin-bottom: 12px;".
			css = string.Format("margin-bottom: {0}px;", this.ViewModel.Properties.BottomMargin);
			return css;
		}
	}
}
