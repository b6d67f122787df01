/*
 * Creates plugin objects by reflection for workflow, queue, authentication, assessments,
 * navigation, administration, privilege management and file storage. Each getter reads a type name
 * from its own app setting, loads the one plugins assembly named by the PluginsFolder and
 * PluginsAssembly settings, creates that type through its parameterless constructor, and casts it
 * to the matching interface. Nothing is cached in this class, so each call returns a new instance.
 * All getters depend on HttpContext.Current to map the plugins folder.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Web;

namespace SelfEvaluation.Plugins
{
    public class PluginLoader
    {
        /// <summary>
        /// WorkflowPluginTypeName must be a namespace-qualified type in the plugins assembly that
        /// has a public parameterless constructor and implements IWorkflowPlugin; if the type does
        /// not implement it, the cast throws InvalidCastException.
        /// </summary>
        public static IWorkflowPlugin GetWorkflowPlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["WorkflowPluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IWorkflowPlugin plugin = (IWorkflowPlugin)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Same lookup, using QueuePluginTypeName and IQueuePlugin.
        /// </summary>
        public static IQueuePlugin GetQueuePlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["QueuePluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IQueuePlugin plugin = (IQueuePlugin)Activator.CreateInstance(type);

            return plugin;
        }
        
        /// <summary>
        /// Same lookup, using AuthenticationPluginTypeName and IAuthenticationPlugin.
        /// </summary>
        public static IAuthenticationPlugin GetAuthenticationPlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["AuthenticationPluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IAuthenticationPlugin plugin = (IAuthenticationPlugin)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Same lookup, using AssessmentsPluginTypeName and IAssessmentsPlugin.
        /// </summary>
        public static IAssessmentsPlugin GetAssessmentsPlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["AssessmentsPluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IAssessmentsPlugin plugin = (IAssessmentsPlugin)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Same lookup, using NavigationPluginTypeName and INavigationPlugin.
        /// </summary>
        public static INavigationPlugin GetNavigationPlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["NavigationPluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            INavigationPlugin plugin = (INavigationPlugin)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Same lookup, using AdministrationPluginTypeName and IAdministrationPlugin.
        /// </summary>
        public static IAdministrationPlugin GetAdministrationPlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["AdministrationPluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IAdministrationPlugin plugin = (IAdministrationPlugin)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Same lookup, using PrivilegeManagerPluginTypeName, with the result typed as
        /// IPrivilegeManager.
        /// </summary>
        public static IPrivilegeManager GetPrivilegeManagerPlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["PrivilegeManagerPluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IPrivilegeManager plugin = (IPrivilegeManager)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Same lookup, using FileStorePluginTypeName, with the result typed as IFileStore.
        /// </summary>
        public static IFileStore GetFileStorePlugin()
        {
            string sPluginType = ConfigurationManager.AppSettings["FileStorePluginTypeName"];

            Assembly assembly = LoadPluginAssembly();

            Type type = assembly.GetType(sPluginType);

            IFileStore plugin = (IFileStore)Activator.CreateInstance(type);

            return plugin;
        }

        /// <summary>
        /// Maps the PluginsFolder virtual path to a physical directory and appends "/" plus the
        /// assembly file name; for example, "~/Plugins" and "Custom.dll" give the mapped Plugins
        /// directory followed by "/Custom.dll". It must run during a request, because it uses
        /// HttpContext.Current.
        /// </summary>
        private static Assembly LoadPluginAssembly()
        {
            string sPluginsFolder = ConfigurationManager.AppSettings["PluginsFolder"];
            string sPluginsAssembly = ConfigurationManager.AppSettings["PluginsAssembly"];

            // Assembly.LoadFrom with a path already loaded returns that loaded assembly, so
            // repeated getter calls do not load a second copy.
            Assembly assembly = Assembly.LoadFrom(HttpContext.Current.Server.MapPath(sPluginsFolder) + "/" + sPluginsAssembly);

            return assembly;
        }
    }
}
