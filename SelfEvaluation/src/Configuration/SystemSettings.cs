/*
 * Exposes the "systemSettings" section of the application configuration as typed, read-only
 * properties. Callers go through Current, which asks ConfigurationManager for the section on every
 * access. Each getter then reads one attribute by key from the section's indexer and casts it to
 * the declared type. None of the attributes are required, so any that are left out fall back to
 * the DefaultValue in their ConfigurationProperty attribute.
 */
using System;
using System.Configuration;

namespace SelfEvaluation.Configuration {
    public class SystemSettings : ConfigurationSection {
        /// <summary>
        /// Current keeps no cache of its own, and it is null when the configuration defines no
        /// section named "systemSettings", so callers that dereference it rely on that section
        /// being registered.
        /// </summary>
        public static SystemSettings Current {
            get {
                return GetCurrentSettings();
            }
        }
        private static SystemSettings GetCurrentSettings() {
            // This cast throws InvalidCastException if the name is registered to a different
            // section type.
            SystemSettings Settings = (SystemSettings)ConfigurationManager.GetSection("systemSettings");
            return Settings;
        }

        /// <summary>
        /// The key in each getter must match the name in the attribute above it, because that is
        /// the key the parsed value is stored under.
        /// </summary>
        [ConfigurationProperty("showCAPS", DefaultValue = "false", IsRequired = false)]
        public bool ShowCAPS {
            get {
                return (bool)this["showCAPS"];
            }
        }

        [ConfigurationProperty("responsePageTitle", DefaultValue = "Delegate", IsRequired = false)]
        public string ResponsePageTitle {
            get {
                return (string)this["responsePageTitle"];
            }
        }

        [ConfigurationProperty("primaryLinkedUserFieldLabel", DefaultValue = "Primary Delegate", IsRequired = false)]
        public string PrimaryLinkedUserFieldLabel {
            get {
                return (string)this["primaryLinkedUserFieldLabel"];
            }
        }

        [ConfigurationProperty("secondaryLinkedUserFieldLabel", DefaultValue = "Secondary Delegate", IsRequired = false)]
        public string SecondaryLinkedUserFieldLabel {
            get {
                return (string)this["secondaryLinkedUserFieldLabel"];
            }
        }

        /// <summary>
        /// The value is read as an integer with no bounds check here, so zero or negative values
        /// pass straight through to callers.
        /// </summary>
        [ConfigurationProperty("autoSaveInterval", DefaultValue = 30, IsRequired = false)]
        public int AutoSaveInterval {
            get {
                return (int)this["autoSaveInterval"];
            }
        }

        [ConfigurationProperty("logoutPageUrl", DefaultValue = "~/Logout.aspx", IsRequired = false)]
        public string LogoutPageUrl
        {
            get
            {
                return (string)this["logoutPageUrl"];
            }
        }
        
        [ConfigurationProperty("emailFromAddress", DefaultValue = "", IsRequired = false)]
        public string EmailFromAddress
        {
            get
            {
                return (string)this["emailFromAddress"];
            }
        }

        [ConfigurationProperty("emailTestAddress", DefaultValue = "", IsRequired = false)]
        public string EmailTestAddress
        {
            get
            {
                return (string)this["emailTestAddress"];
            }
        }

        [ConfigurationProperty("smtpServer", DefaultValue = "", IsRequired = false)]
        public string SmtpServer
        {
            get
            {
                return (string)this["smtpServer"];
            }
        }

        [ConfigurationProperty("smtpLogin", DefaultValue = "", IsRequired = false)]
        public string SmtpLogin
        {
            get
            {
                return (string)this["smtpLogin"];
            }
        }
        
        /// <summary>
        /// This is read as plain text from the configuration file, like the other SMTP values.
        /// </summary>
        [ConfigurationProperty("smtpPassword", DefaultValue = "", IsRequired = false)]
        public string SmtpPassword
    {
            get
            {
                return (string)this["smtpPassword"];
            }
        }
    }
}
