/*
 * Reads a whole text file from a virtual path that is mapped against the current HTTP request, so
 * an active HttpContext is needed.
 */
using System.IO;
using System.Web;

namespace SelfEvaluation.Helpers
{
    public static class FileHelper
    {
        public static string ReadStringFromFile(string filePath)
        {
            var absoluteFilePath = HttpContext.Current.Server.MapPath(filePath);
            var content = string.Empty;
            StreamReader reader = null;
            try
            {
                reader = File.OpenText(absoluteFilePath);
                content = reader.ReadToEnd();
            }
            finally
            {
                // The reader is null only when opening failed, and that exception propagates;
                // otherwise the reader is closed even if reading throws.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return content;
        }
    }
}
