/*
 * Renders a separator form object, which takes no input. Its ParseSubmittedValues returns an empty
 * list, and its CSS class depends on the current mode.
 */
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Forms.Partials
{
    public partial class SeparatorView : StaticFormObjectViewBase
    {
        public SeparatorObject ViewModel { get; set; }

        public override void SetFormObject(IFormObject formObject)
        {
            if (formObject is SeparatorObject)
            {
                ViewModel = (SeparatorObject)formObject;
            }
        }

        /// <summary>
        /// Declared with new rather than override, so a call made through a base-class reference
        /// does not reach this method.
        /// </summary>
        public new List<ResponseValue> ParseSubmittedValues()
        {
            var values = new List<ResponseValue>();
            return values;
        }

        protected string CssClass()
        {
            // The visible "separator-box" class is kept for Build mode and for any mode not listed
            // below.
            string cssClass = "separator-box";

            if (Mode == FormObjectMode.Build)
            {
                cssClass = "separator-box";
            }
            else if (Mode == FormObjectMode.View)
            {
                // View and Edit both switch to the hidden class.
                cssClass = "separator-box-hidden";
            }
            else if (Mode == FormObjectMode.Edit)
            {
                cssClass = "separator-box-hidden";
            }

            return cssClass;
        }

        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;
            // Example: BottomMargin 15 gives "margin-bottom: 15px;".
            styles = string.Format("margin-bottom: {0}px;", ViewModel.Properties.BottomMargin);
            return styles;
        }
    }
}
