/*
 * Abstract base for views of form objects that submit several values. It holds the display Mode
 * and the list of submitted values, and each derived view supplies SetFormObject and
 * ParseSubmittedValues.
 */
using System.Collections.Generic;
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
    public abstract class MultipleFieldFormObjectViewBase : System.Web.UI.UserControl, IFormObjectView
    {
        #region properties

        private FormObjectMode mode;
        public FormObjectMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        private List<ResponseValue> submittedValues;
        public List<ResponseValue> SubmittedValues
        {
            get { return this.submittedValues; }
            set { this.submittedValues = value; }
        }

        public MultipleFieldFormObjectViewBase()
        {
            // Starts with an empty list so derived views can read SubmittedValues before any
            // values are assigned.
            this.SubmittedValues = new List<ResponseValue>();
        }
        #endregion


        public abstract void SetFormObject(IFormObject formObject);

        public abstract List<ResponseValue> ParseSubmittedValues();
    }
}
