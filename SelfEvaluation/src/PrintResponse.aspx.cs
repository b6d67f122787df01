/*
 * OnInit sends a visitor with no signed-in user to the login page, passing the current path and
 * query as the redirect. Otherwise it loads the response named by responseId and its evaluation,
 * then hands both, the user and a year-based title to a PrintResponse user control placed in the
 * placeholder.
 */
using System;
using System.Web.UI;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation
{
    /// <summary>
    /// Shows the PrintResponse control for the response of the query string (ViewResponse links it as
    /// ~/PrintResponse.aspx?responseId=..&amp;mode=pdf), with the Print master page.
    /// </summary>
    public partial class PrintResponse : Page
    {
        /// <summary>
        /// Adding the control in OnInit lets it pass through all the later page events, such as
        /// Load and PreRender, like a control declared in markup.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            User currentUser = UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
                return;
            }

            int responseId = FormValue.ToNullableInt(Request.QueryString, "responseId").Value;
            ResponseRepository responseRepository = new ResponseRepository();
            Response response = responseRepository.GetById(responseId);

            EvaluationRepository evaluationRepository = new EvaluationRepository();
            Evaluation evaluation = evaluationRepository.GetById(response.Evaluation.Id);

            // LoadControl builds the control from its .ascx file, and the cast gives access to the
            // code-behind properties, which are set before the control joins the page.
            Controls.PrintResponse printResponse = (Controls.PrintResponse)this.LoadControl("~/Controls/PrintResponse.ascx");
            printResponse.CurrentUser = currentUser;
            printResponse.Response = response;
            printResponse.Evaluation = evaluation;
            printResponse.PageTitle = this.EvaluationTitle(evaluation.Year);

            this.phPrintResponse.Controls.Add(printResponse);
        }
    }
}
