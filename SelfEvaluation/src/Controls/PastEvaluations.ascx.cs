/*
 * On pre-render, fetches every response of the set User through ResponseRepository and drops the
 * one whose Id equals the set Response's. It orders the rest by evaluation year, newest first, and
 * binds them to the repeater. Both properties must be set before pre-render, since both are
 * dereferenced here.
 */
using System;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Controls
{
    /// <summary>
    /// Lists the user's other responses, each linked to its view page.
    /// </summary>
    public partial class PastEvaluations : System.Web.UI.UserControl
    {
        public Response Response { get; set; }
        public User User { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            var responseRepository = new ResponseRepository();
            var pastResponses = responseRepository.GetResponsesForUser(User.Id)
                .Where(x => x.Id != Response.Id)
                .OrderByDescending(x => x.Evaluation.Year)
                .ToList();

            rptPastEvaluations.DataSource = pastResponses;
            rptPastEvaluations.DataBind();
            // The placeholder shows only when no other response remains, for example for a user
            // whose single response is the current one.
            phNoPastEvaluations.Visible = pastResponses.Count == 0;

            base.OnPreRender(e);
        }
    }
}
