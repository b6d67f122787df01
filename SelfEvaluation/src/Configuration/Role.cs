/*
 * Reads one role element from the application configuration: its name, numeric level and start
 * page, plus two optional child elements holding system rights and workflow rights. Name, level
 * and start page are marked required, so loading the configuration fails when one of them is
 * missing.
 */
using System.Configuration;

namespace SelfEvaluation.Configuration
{
	public class Role : ConfigurationElement
	{
		[ConfigurationProperty("name", DefaultValue = "", IsRequired = true)]
		public string Name
		{
			get { return (string)this["name"]; }
		}

		[ConfigurationProperty("level", DefaultValue = 1, IsRequired = true)]
		public int Level
		{
			get { return (int)this["level"]; }
		}

		[ConfigurationProperty("startPage", DefaultValue = "", IsRequired = true)]
		public string StartPage
		{
			get { return (string)this["startPage"]; }
		}

		[ConfigurationProperty("systemRights", IsRequired = false)]
		public SystemRights SystemRights
		{
			get { return (SystemRights)this["systemRights"]; }
		}

		[ConfigurationProperty("workflowRights", IsRequired = false)]
		public WorkflowRights WorkflowRights
		{
			get { return (WorkflowRights)this["workflowRights"]; }
		}
	}
}
