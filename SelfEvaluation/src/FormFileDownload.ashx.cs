/*
 * HTTP handler that sends a stored form file as a download, chosen by the 'id' query parameter. An
 * unknown id gets a plain-text 404. A found file is written with its stored name, byte length and
 * content type, with caching turned off.
 */
using System;
using System.Web;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation
{
    public class FormFileDownload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            int? formFileId = FormValue.ToNullableInt(context.Request.QueryString, "id");

            FormFileRepository formFileRepo = new FormFileRepository();
            FormFile formFile = formFileRepo.GetById(formFileId.Value);
            if (formFile == null)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 404;
                context.Response.Write("Attachment not found.");
            }
            else
            {
                context.Response.Clear();
                context.Response.Buffer = true;
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + formFile.Filename + "\"");
                // Content-Length comes from the stored byte array, not from the Size property.
                context.Response.AddHeader("Content-Length", formFile.Data.Length.ToString());
                context.Response.ContentType = formFile.Type;
                context.Response.BinaryWrite(formFile.Data);
                context.Response.Flush();
                // End stops further processing once the bytes are flushed.
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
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
