/*
 * Exposes the role child elements of a configuration section as a basic map keyed by each role's
 * Name, so a role can be fetched by position or by name. While configuration is read, the base
 * class calls CreateNewElement for each role element and GetElementKey to key it.
 */
using System;
using System.Configuration;
using System.Web;

namespace SelfEvaluation.Configuration
{
    /// <summary>
    /// Collections of roles that pertain to a specific division.
    /// </summary>
    [ConfigurationCollection(typeof(Role), AddItemName = "role",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class RoleCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Shared by all instances and left empty, because the collection declares no attributes of
        /// its own, only child elements.
        /// </summary>
        private static ConfigurationPropertyCollection _properties;

        static RoleCollection()
        {
            // Initialize Property collection
            _properties = new ConfigurationPropertyCollection();
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
        /// <summary>
        /// Must match AddItemName in the class attribute, because in a basic map each child element
        /// with this name is added to the collection.
        /// </summary>
        protected override string ElementName
        {
            get { return "role"; }
        }

        /// <summary>
        /// Indexer.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Role this[int index]
        {
            get
            {
                return (Role)BaseGet(index);
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                this.BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Hides the base string lookup and casts the element stored under that Name key; BaseGet
        /// returns null when no role has that name.
        /// </summary>
        public new Role this[string name]
        {
            get { return (Role)BaseGet(name); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Role();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((Role)element).Name;
        }
    }
}
