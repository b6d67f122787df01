/*
 * Serves one addendum of a response as a download. responseId picks the response and addendumId
 * picks one entry among its Addenda. The signed-in user's AliasOrSelf must hold View on that
 * response, as reported by the privilege manager plugin. Refused users are sent to the permission
 * error page, and an id that matches no addendum gets a plain-text 404.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation
{
    public class ResponseAddendumDownload : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            int? responseId = FormValue.ToNullableInt(context.Request.QueryString, "responseId");
            int? addendumId = FormValue.ToNullableInt(context.Request.QueryString, "addendumId");
            ResponseRepository responseRepo = new ResponseRepository();
            Response response = responseRepo.GetById(responseId.Value);
            User currentUser = UserSession.Current.LoginUser;
            // Here the privilege check runs before the addendum is looked up, and having no
            // signed-in user is treated as refused.
            if (currentUser == null || !PluginLoader.GetPrivilegeManagerPlugin().GetUserPrivilegesForResponse(currentUser.AliasOrSelf, response).Has(ResponsePrivilege.View))
            {
                // The one-argument Redirect ends the request, so a refused user never reaches the
                // lookup below.
                context.Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }
            // The addendum is searched for only among this response's own Addenda, so an id that
            // belongs to another response also ends in the 404 branch.
            ResponseAddendum addendum = response.Addenda.FirstOrDefault(x => x.Id == addendumId);
            if (addendum == null)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 404;
                context.Response.Write("Addendum not found.");
            }
            else
            {
                // Discards earlier output and turns off caching before the headers are set.
                // Content-Length is the stored byte count of the addendum.
                context.Response.Clear();
                context.Response.Buffer = true;
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + addendum.Filename + "\"");
                context.Response.AddHeader("Content-Length", addendum.Data.Length.ToString());
                context.Response.ContentType = addendum.Type;
                context.Response.BinaryWrite(addendum.Data);
                context.Response.Flush();
                // Ends the request once the bytes are flushed, so no further output follows the
                // file.
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
