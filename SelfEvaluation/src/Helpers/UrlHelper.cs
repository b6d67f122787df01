/*
 * Builds cache-busting content URLs. Each "~" is replaced with the application path, and a version
 * value from the executing assembly's last write time is appended as the query string.
 */
using System;
using System.Reflection;
using System.IO;

namespace SelfEvaluation.Helpers
{
    /// <summary>
    /// Url helper extensions
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// Url for the specific content with versioning information
        /// </summary>
        public static string VersionedContent(string content)
        {
            // TrimEnd removes a trailing slash, so a root path "/" becomes empty and "~/x.css"
            // becomes "/x.css".
            string appPath = System.Web.HttpContext.Current.Request.ApplicationPath
                .TrimEnd(new char[] { '/' });

            // The version is computed on the first call only and then kept in the static field.
            if (version == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileInfo fi = new FileInfo(assembly.Location);
                version = fi.LastWriteTime.ToString("yyyyMMddHHmm");
            }
            return string.Format("{0}?v={1}", content.Replace("~", appPath), version);
        }
        private static string version = null;
    }
}
