/*
 * Serves a file attached to one field of an assessment as a download, picking the assessment and
 * field from the query string. The assessment is loaded first, the caller's access is checked
 * against it, and only then is its stored file value looked up and written out. Session state is
 * required because the logged-in user comes from the session.
 */
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace SelfEvaluation
{
    public class AssessmentAttachmentDownload : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            var assessmentId = FormValue.ToNullableInt(context.Request.QueryString, "assessmentId");
            var fieldId = FormValue.ToNullableInt(context.Request.QueryString, "fieldId");

            var repository = new AssessmentRepository();
            var assessment = assessmentId.HasValue ? repository.GetById(assessmentId.Value) : null;
            var currentUser = UserSession.Current.LoginUser;
            // Access is refused when nobody is logged in, or when none of the user's aliases owns
            // the assessment and the privilege plugin does not grant ViewAssessments on its
            // response; Redirect(url) ends the response, so nothing below runs after it.
            if (assessment != null && (currentUser == null || (!currentUser.Aliases.Any(u => u.Id == assessment.User.Id)
                && !PluginLoader.GetPrivilegeManagerPlugin().GetUserPrivilegesForResponse(currentUser.AliasOrSelf, assessment.Response).Has(ResponsePrivilege.ViewAssessments))))
            {
                context.Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }

            // A missing assessment or a null fieldId finds no match here, since an int compared
            // with a null int? is false, so both reach the 404.
            var assessmentValue = assessment == null ? null : assessment.AssessmentValues.FirstOrDefault(av => av.Field.Id == fieldId);
            if (assessmentValue == null || assessmentValue.FileValue == null)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 404;
                context.Response.Write("Attachment not found.");
                return;
            }

            // Clearing first drops anything already buffered, so only the file bytes reach the
            // client.
            context.Response.Clear();
            context.Response.Buffer = true;
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + assessmentValue.FileValue.Filename + "\"");
            context.Response.AddHeader("Content-Length", assessmentValue.FileValue.Data.Length.ToString());
            context.Response.ContentType = assessmentValue.FileValue.Type;
            context.Response.BinaryWrite(assessmentValue.FileValue.Data);
            context.Response.Flush();
            context.Response.End();
        }

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET create a new handler instance for each request.
                return false;
            }
        }
    }
}
