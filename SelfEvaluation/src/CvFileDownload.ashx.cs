/*
 * Streams the CV file stored on one response as a download. The responseId query value picks the
 * response, and the signed-in user's AliasOrSelf must hold the View privilege on it, as reported
 * by the privilege manager plugin. A response that does not exist, or one with no CV file, gets a
 * plain-text 404 instead.
 */
using System;
using System.Web;
using System.Web.SessionState;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation
{
    public class CvFileDownload : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            int? responseId = FormValue.ToNullableInt(context.Request.QueryString, "responseId");
            ResponseRepository responseRepo = new ResponseRepository();
            Response response = responseRepo.GetById(responseId.Value);
            User currentUser = UserSession.Current.LoginUser;
            // The privilege check runs only when the response exists, so an unknown id skips the
            // error page and falls through to the 404 below. Having no signed-in user counts the
            // same as lacking View.
            if (response != null && (currentUser == null || !PluginLoader.GetPrivilegeManagerPlugin().GetUserPrivilegesForResponse(currentUser.AliasOrSelf, response).Has(ResponsePrivilege.View)))
            {
                // Redirect with one argument ends the request, so none of the code below runs for
                // a refused user.
                context.Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }
            if (response == null || response.CvFile == null)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 404;
                context.Response.Write("Curriculum vitae not found.");
            }
            else
            {
                // Clear and Buffer drop any output written so far, and NoCache keeps the file out
                // of caches. The attachment disposition then makes the browser save the bytes
                // under the stored file name.
                context.Response.Clear();
                context.Response.Buffer = true;
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + response.CvFile.Filename + "\"");
                context.Response.AddHeader("Content-Length", response.CvFile.Data.Length.ToString());
                context.Response.ContentType = response.CvFile.Type;
                context.Response.BinaryWrite(response.CvFile.Data);
                context.Response.Flush();
                // End stops the request right after the flush, so nothing else is appended to the
                // file bytes.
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
