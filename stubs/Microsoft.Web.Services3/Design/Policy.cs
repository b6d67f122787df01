// STAND-IN for WSE 3.0's policy classes (Microsoft.Web.Services3.Design, not served here); see
// ../WebServicesClientProtocol.cs. Only what the SecurityHelpers of 003, 005 (Galrovia) and 002 (Elrerex) call:
//   new UsernameTokenProvider(user, password); new UsernameOverTransportAssertion();
//   .UsernameTokenProvider = ...; .ServiceActor = ...; new Policy(assertion); new Policy(new PolicyAssertion[] { a })
using System.Collections.Generic;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Design
{
    /// <summary>Stand-in: the assertions a proxy's messages follow.</summary>
    public class Policy
    {
        private readonly List<PolicyAssertion> assertions = new List<PolicyAssertion>();

        public Policy(params PolicyAssertion[] assertions)
        {
            if (assertions != null) this.assertions.AddRange(assertions);
        }

        internal IList<PolicyAssertion> Assertions
        {
            get { return assertions; }
        }
    }

    /// <summary>Stand-in: base of the policy assertions.</summary>
    public abstract class PolicyAssertion
    {
    }

    /// <summary>Stand-in: the client sends a username token (the transport, https, protects it).</summary>
    public class UsernameOverTransportAssertion : PolicyAssertion
    {
        public UsernameTokenProvider UsernameTokenProvider { get; set; }

        /// <summary>Written as the soap:actor of the wsse:Security header when set.</summary>
        public string ServiceActor { get; set; }
    }

    /// <summary>Stand-in: gives the username token for a user name and password.</summary>
    public class UsernameTokenProvider
    {
        private readonly string username;
        private readonly string password;

        public UsernameTokenProvider(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        internal UsernameToken GetToken()
        {
            return new UsernameToken(username, password);
        }
    }
}
