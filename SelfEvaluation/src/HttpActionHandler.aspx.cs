/*
 * Dispatches a request to the class in SelfEvaluation.HttpActions whose name equals the "action"
 * parameter. The parameter and the collection passed to the action both come from the query string
 * for GET and from the form otherwise, and the string the action returns is written as the
 * response.
 */
using SelfEvaluation.HttpActions;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation
{
    public partial class HttpActionHandler : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string action = string.Empty;
            if (this.Request.RequestType == "GET")
            {
                action = this.Request.QueryString["action"];
            }
            else
            {
                action = this.Request.Form["action"];
            }

            int index = 0;
            bool actionNotFound = true;
            string response = string.Empty;
            // Scans the assembly's public types and stops at the first exact, case-sensitive name
            // match. The type needs a parameterless constructor and must implement IHttpAction, or
            // the cast throws. With no match, the response body is empty.
            Type[] types = System.Reflection.Assembly.GetExecutingAssembly().GetExportedTypes();
            while (actionNotFound && index < types.Length)
            {
                Type type = types[index];
                if (type.Namespace == "SelfEvaluation.HttpActions" && type.Name == action)
                {
                    actionNotFound = false;
                    IHttpAction httpAction = (IHttpAction)Activator.CreateInstance(type);
                    if (this.Request.RequestType == "GET")
                    {
                        response = httpAction.Execute(this.Request.QueryString);
                    }
                    else
                    {
                        response = httpAction.Execute(this.Request.Form);
                    }
                }

                index++;
            }

            Response.Write(response);
        }
    }
}
