/*
 * Serves a file stored as a field value of a response as an HTTP download. The query string
 * supplies responseId and fieldId. The response is loaded, the session's login user is checked for
 * View privilege through the privilege manager plugin, and the matching field's file is written as
 * the body. A plain-text 404 is returned when the field has no file.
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
    public class ResponseAttachmentDownload : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            int? responseId = FormValue.ToNullableInt(context.Request.QueryString, "responseId");
            int? fieldId = FormValue.ToNullableInt(context.Request.QueryString, "fieldId");
            ResponseRepository responseRepo = new ResponseRepository();
            Response response = responseRepo.GetById(responseId.Value);
            User currentUser = UserSession.Current.LoginUser;
            // Privileges are looked up for AliasOrSelf. Redirect with one argument ends the
            // response, so the code below runs only for a permitted user.
            if (currentUser == null || !PluginLoader.GetPrivilegeManagerPlugin().GetUserPrivilegesForResponse(currentUser.AliasOrSelf, response).Has(ResponsePrivilege.View))
            {
                context.Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }
            // The first value whose field id matches is used; a null fieldId matches none and
            // leads to the 404 branch.
            ResponseValue rv = response.ResponseValues.FirstOrDefault(x => x.Field.Id == fieldId);
            if (rv == null || rv.FileValue == null)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 404;
                context.Response.Write("Attachment not found.");
            }
            else
            {
                context.Response.Clear();
                // The body is buffered until Flush, and End stops any further output after the
                // file bytes.
                context.Response.Buffer = true;
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + rv.FileValue.Filename + "\"");
                context.Response.AddHeader("Content-Length", rv.FileValue.Data.Length.ToString());
                context.Response.ContentType = rv.FileValue.Type;
                context.Response.BinaryWrite(rv.FileValue.Data);
                context.Response.Flush();
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET use a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
