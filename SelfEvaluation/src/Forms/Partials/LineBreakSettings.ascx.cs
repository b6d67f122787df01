/*
 * Holds the line break object that the host assigns through ViewModel for the settings panel. Its
 * OnLoad only passes to the base class, which raises the control's Load event.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SelfEvaluation.Domain.Entities.FormObjects;
using Telerik.Web.UI;

namespace SelfEvaluation.Forms.Partials
{
    public partial class LineBreakSettings : System.Web.UI.UserControl
    {
        #region properties

        private LineBreakObject viewModel;
        public LineBreakObject ViewModel
        {
            get { return this.viewModel; }
            set { this.viewModel = value; }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    }
}
