/*
 * Exposes a set of boolean permission and membership flags read from a configuration element. Each
 * property reads its attribute through the element indexer. An attribute left out of the
 * configuration falls back to false, so a right is granted only when it is set explicitly.
 */
using System.Configuration;

namespace SelfEvaluation.Configuration
{
    /// <summary>
    /// Each flag is independent. The class never combines or derives one flag from another.
    /// </summary>
    public class SystemRights : ConfigurationElement
    {
        /// <summary>
        /// The name in the attribute must match the indexer key exactly. Otherwise the property
        /// reads a different entry from the one declared.
        /// </summary>
        [ConfigurationProperty("canViewAdminScreen", DefaultValue = false)]
        public bool CanViewAdminScreen
        {
            // The cast is safe because the declared default is a bool, so an absent attribute
            // yields false rather than null.
            get { return (bool)this["canViewAdminScreen"]; }
        }

        [ConfigurationProperty("canViewSystemQueue", DefaultValue = false)]
        public bool CanViewSystemQueue
        {
            get { return (bool)this["canViewSystemQueue"]; }
        }

        [ConfigurationProperty("canManageEvaluationTemplates", DefaultValue = false)]
        public bool CanManageEvaluationTemplates
        {
            get { return (bool)this["canManageEvaluationTemplates"]; }
        }

        /// <summary>
        /// Reminder management is split into four flags, one for each scope. A true value at one
        /// scope grants nothing at another unless that flag is also set.
        /// </summary>
        [ConfigurationProperty("canManageAllReminders", DefaultValue = false)]
        public bool CanManageAllReminders
        {
            get { return (bool)this["canManageAllReminders"]; }
        }

        [ConfigurationProperty("canManageDepartmentReminders", DefaultValue = false)]
        public bool CanManageDepartmentReminders
        {
            get { return (bool)this["canManageDepartmentReminders"]; }
        }

        [ConfigurationProperty("canManageDivisionReminders", DefaultValue = false)]
        public bool CanManageDivisionReminders
        {
            get { return (bool)this["canManageDivisionReminders"]; }
        }

        [ConfigurationProperty("canManageSubdivisionReminders", DefaultValue = false)]
        public bool CanManageSubdivisionReminders
        {
            get { return (bool)this["canManageSubdivisionReminders"]; }
        }

        [ConfigurationProperty("canManageDepartments", DefaultValue = false)]
        public bool CanManageDepartments
        {
            get { return (bool)this["canManageDepartments"]; }
        }

        /// <summary>
        /// User management follows the same four-way split as reminders, and each scope is checked
        /// on its own.
        /// </summary>
        [ConfigurationProperty("canManageAllUsers", DefaultValue = false)]
        public bool CanManageAllUsers
        {
            get { return (bool)this["canManageAllUsers"]; }
        }

        [ConfigurationProperty("canManageDepartmentUsers", DefaultValue = false)]
        public bool CanManageDepartmentUsers
        {
            get { return (bool)this["canManageDepartmentUsers"]; }
        }

        [ConfigurationProperty("canManageDivisionUsers", DefaultValue = false)]
        public bool CanManageDivisionUsers
        {
            get { return (bool)this["canManageDivisionUsers"]; }
        }

        [ConfigurationProperty("canManageSubdivisionUsers", DefaultValue = false)]
        public bool CanManageSubdivisionUsers
        {
            get { return (bool)this["canManageSubdivisionUsers"]; }
        }

        /// <summary>
        /// The three membership flags are plain values. Nothing here ties them to the department,
        /// division or subdivision management rights above.
        /// </summary>
        [ConfigurationProperty("isInDepartment", DefaultValue = false)]
        public bool IsInDepartment
        {
            get { return (bool)this["isInDepartment"]; }
        }

        [ConfigurationProperty("isInDivision", DefaultValue = false)]
        public bool IsInDivision
        {
            get { return (bool)this["isInDivision"]; }
        }

        [ConfigurationProperty("isInSubdivision", DefaultValue = false)]
        public bool IsInSubdivision
        {
            get { return (bool)this["isInSubdivision"]; }
        }

        /// <summary>
        /// The delegate flags are also read as separate values, and this class does not link one to
        /// the other.
        /// </summary>
        [ConfigurationProperty("canBeDelegate", DefaultValue = false)]
        public bool CanBeDelegate
        {
            get { return (bool)this["canBeDelegate"]; }
        }

        [ConfigurationProperty("hasDelegate", DefaultValue = false)]
        public bool HasDelegate
        {
            get { return (bool)this["hasDelegate"]; }
        }
    }
}
