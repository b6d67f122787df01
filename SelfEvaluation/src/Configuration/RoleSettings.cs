/*
 * Exposes the roleSettings configuration section as a typed section whose roles collection is
 * indexed by role name. Both static accessors read the section on each call.
 */
using System.Configuration;


namespace SelfEvaluation.Configuration
{
    public class RoleSettings : ConfigurationSection
    {
        public static RoleSettings Current
        {
            get { return GetCurrentSettings(); }
        }
        
        [ConfigurationProperty("roles", IsDefaultCollection = false)]
        public RoleCollection Roles
        {
            get { return (RoleCollection)this["roles"]; }
        }
        
        public static Role For(string roleName)
        {
            var roleSettings = GetCurrentSettings();
            return roleSettings.Roles[roleName];
        }
                
        private static RoleSettings GetCurrentSettings()
        {
            // GetSection yields null when there is no roleSettings section, and the cast passes
            // that null on.
            var settings = (RoleSettings)ConfigurationManager.GetSection("roleSettings");
            return settings;
        }

    }
}
