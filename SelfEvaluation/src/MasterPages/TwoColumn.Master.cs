/*
 * Code-behind for a two-column master page. Its OnLoad only calls the base MasterPage handling.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.MasterPages
{
    public partial class TwoColumn : System.Web.UI.MasterPage
    {
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}
    }
}
