using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;

namespace SelfEvaluation.Configuration
{
    /// <summary>
    /// Describes the rights associated with a role in the workflow up the chain.
    /// </summary>
    public class WorkflowRights : ConfigurationElement
    {
        /// <summary>
        /// Does this role's submission of response result in the response being set as submitted.
        /// </summary>
        [ConfigurationProperty("submitsResponse", DefaultValue = false)]
        public bool SubmitsResponse
        {
            // Every right defaults to false, so an attribute left out of the configuration
            // withholds that right rather than granting it.
            get { return (bool)this["submitsResponse"]; }
        }
        /// <summary>
        /// Does moving the response back to a previous user in the workflow process
        /// immediately return the response to the user who originally submitted it.
        /// </summary>
        [ConfigurationProperty("movePreviousReturnsToSubmitter", DefaultValue = false)]
        public bool MovePreviousReturnsToSubmitter
        {
            // Each property is a bool, so the configuration system parses these attributes as
            // booleans when loading. A value that is not a valid boolean fails at load time rather
            // than at this cast.
            get { return (bool)this["movePreviousReturnsToSubmitter"]; }
        }
        /// <summary>
        /// Can a user with this role exclude a user from the workflow process.
        /// Also called "custom workflow assignment" in the workflow system.
        /// </summary>
        [ConfigurationProperty("canBeExcludedFromWorkflow", DefaultValue = false)]
        public bool CanBeExcludedFromWorkflow
        {
            get { return (bool)this["canBeExcludedFromWorkflow"]; }
        }
        /// <summary>
        /// Can a user with this role assess responses from other users.
        /// </summary>
        [ConfigurationProperty("canAssessResponses", DefaultValue = false)]
        public bool CanAssessResponses
        {
            get { return (bool)this["canAssessResponses"]; }
        }
        /// <summary>
        /// Can a user with this role approve responses from other users.
        /// </summary>
        [ConfigurationProperty("canApproveResponses", DefaultValue = false)]
        public bool CanApproveResponses
        {
            get { return (bool)this["canApproveResponses"]; }
        }
        /// <summary>
        /// Can a user with this role approve responses from other users
        /// without an assessment.
        /// </summary>
        [ConfigurationProperty("canApproveResponsesWithoutAssessment", DefaultValue = false)]
        public bool CanApproveResponsesWithoutAssessment
        {
            // This flag is read separately from CanApproveResponses. Nothing in this class
            // requires one to be set when the other is.
            get { return (bool)this["canApproveResponsesWithoutAssessment"]; }
        }
    }
}
