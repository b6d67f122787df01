/*
 * Abstract base for form object views that hold a single value. It carries the display Mode and
 * one SubmittedValue, and derived views such as EmailAddressView implement SetFormObject and
 * ParseSubmittedValue.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SelfEvaluation.Domain.Entities.FormObjects;
using Telerik.Web.UI;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Forms.Partials
{
    public abstract class SingleFieldFormObjectViewBase : System.Web.UI.UserControl, IFormObjectView
    {
        #region properties

        private FormObjectMode mode;
        public FormObjectMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        private ResponseValue submittedValue;
        /// <summary>
        /// Null means no saved value, which EmailAddressView treats as empty when rendering.
        /// </summary>
        public ResponseValue SubmittedValue
        {
            get { return this.submittedValue; }
            set { this.submittedValue = value; }
        }
        
        #endregion

        public abstract void SetFormObject(IFormObject formObject);

        public abstract ResponseValue ParseSubmittedValue();
    }
}
