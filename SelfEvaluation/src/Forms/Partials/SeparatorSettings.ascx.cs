/*
 * Code-behind that exposes the SeparatorObject for the separator settings partial; OnLoad only
 * passes on to the base handler.
 */
using SelfEvaluation.Domain.Entities.FormObjects;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Forms.Partials
{
    public partial class SeparatorSettings : System.Web.UI.UserControl
    {
        public SeparatorObject ViewModel { get; set; }
        
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    }
}
