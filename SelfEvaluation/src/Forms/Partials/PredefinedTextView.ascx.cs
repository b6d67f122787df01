/*
 * Renders a predefined text object. SetFormObject stores the object as ViewModel, and the helper
 * methods produce its bottom-margin style and its body text for the markup.
 */
using SelfEvaluation.Controls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Forms.Partials
{
    public partial class PredefinedTextView : StaticFormObjectViewBase
    {
        public PredefinedTextObject ViewModel { get; set; }

        public override void SetFormObject(IFormObject formObject)
        {
            // Objects of any other type are ignored, which leaves ViewModel unchanged and possibly
            // null.
            if (formObject is PredefinedTextObject)
                ViewModel = (PredefinedTextObject) formObject;
        }

        /// <summary>
        /// Retrieves any submitted values for this object from the HTTP request.
        /// </summary>
        /// <returns>List of ResponseValue objects to save.</returns>
        public List<ResponseValue> ParseSubmittedValues()
        {
            // Nothing is added to the list, so the result is always empty.
            List<ResponseValue> values = new List<ResponseValue>();
            return values;
        }

        protected string ObjectBoxStyles()
        {
            string markup = string.Empty;

            // Bottom margin
            markup = string.Format("margin-bottom: {0}px;", this.ViewModel.Properties.BottomMargin);

            return markup;
        }

        protected string EncodedBodyText()
        {
            // HtmlDecode turns entities back into characters, so &lt;b&gt; becomes <b> and stored
            // encoded HTML renders as markup.
            return HttpUtility.HtmlDecode(this.ViewModel.Properties.BodyText);
        }

    }
}
