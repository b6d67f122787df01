/*
 * Sends a response's stored CV as a file download, found by the responseId query value, or a
 * plain-text 404 when the response or its CV file is absent.
 */
using System;
using System.Web;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation
{
    public class CvFileDownload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            int? responseId = FormValue.ToNullableInt(context.Request.QueryString, "responseId");
            ResponseRepository responseRepo = new ResponseRepository();
            Response response = responseRepo.GetById(responseId.Value);
            if (response == null || response.CvFile == null)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 404;
                context.Response.Write("Curriculum vitae not found.");
            }
            else
            {
                // Clear drops anything already buffered so that the body holds only the file
                // bytes, and no-cache keeps the browser and proxies from reusing the download.
                context.Response.Clear();
                context.Response.Buffer = true;
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + response.CvFile.Filename + "\"");
                // The length is the byte count of the stored data, so it matches exactly what
                // BinaryWrite sends.
                context.Response.AddHeader("Content-Length", response.CvFile.Data.Length.ToString());
                context.Response.ContentType = response.CvFile.Type;
                context.Response.BinaryWrite(response.CvFile.Data);
                context.Response.Flush();
                // End stops the request after the flush, so nothing further is written after the
                // file.
                context.Response.End();
            }
        }

        /// <summary>
        /// False makes ASP.NET create a new handler for each request instead of pooling one.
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
