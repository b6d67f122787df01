/*
 * Reports where and how the application runs: the bin folder and main assembly path, the runtime
 * environment named in app settings, and an optional user ID for automatic login.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;

namespace SelfEvaluation.Helpers
{
    public static class EnvironmentHelper
    {
        public static string BinFolderPath()
        {
            // Outside a web request there is no HttpContext, so the process working directory is
            // used instead.
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Server.MapPath("~/bin");
            }
            else
            {
                return Directory.GetCurrentDirectory();
            }
        }

        public static string MainAssemblyPath()
        {
            var path = EnvironmentHelper.BinFolderPath() + @"\" + Assembly.GetExecutingAssembly().ManifestModule.Name;
            return path;
        }

        public static RuntimeEnvironment CurrentRuntimeEnvironment()
        {
            var runtimeEnvironment = ConfigurationManager.AppSettings["RuntimeEnvironment"];

            // A missing or empty setting means Development. Any other value must exactly match a
            // RuntimeEnvironment member name, because Enum.Parse here is case-sensitive and throws
            // ArgumentException on an unknown name.
            if (string.IsNullOrEmpty(runtimeEnvironment))
            {
                return RuntimeEnvironment.Development;
            }
            else
            {
                return (RuntimeEnvironment)Enum.Parse(typeof(RuntimeEnvironment), runtimeEnvironment);
            }
        }

        public static int? AutoLoginUserId()
        {
            var autoLoginUserId = ConfigurationManager.AppSettings["AutoLoginUserId"];
            return autoLoginUserId.ToNullableInt();
        }
    }
}
