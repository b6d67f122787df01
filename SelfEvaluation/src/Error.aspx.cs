/*
 * Shows one of three panels, chosen by the errorKey query value: the user configuration or
 * permission panel, or otherwise the general one.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation {
    public class Error : System.Web.UI.Page {
        protected Panel pnlUserConfigError;
        protected Panel pnlPermissionsError;
        protected Panel pnl;
        protected Panel pnlGeneralError;

        protected override void OnInit ( EventArgs e ) {
            // A missing key gives null, which matches neither case-sensitive comparison and so
            // shows the general panel.
            string errorKey = Request.QueryString [ "errorKey" ];

            if ( errorKey == "userConfigError" ) {
                pnlUserConfigError.Visible = true;
            }

            else if ( errorKey == "permissionError" ) {
                pnlPermissionsError.Visible = true;
            }

            else {
                pnlGeneralError.Visible = true;
            }
        }
    }
}
