// STAND-IN for WSE 3.0 (Microsoft.Web.Services3.dll, not served here). It holds only what this project calls:
// the base class of the generated AuthenticationService proxies
//   SelfEvaluation.Plugins.Partners/src/Helpers/AuthenticationService.cs
//   SelfEvaluation.Plugins.Elrerex/src/Helpers/AuthenticationService.Designer.cs
// and SetPolicy, called by the SecurityHelpers of 003, 005 (Galrovia) and 002 (Elrerex).
//
// The proxy's call goes out as SOAP 1.1 over HTTP through System.Web.Services' SoapHttpClientProtocol (Invoke,
// BeginInvoke, InvokeAsync are the framework's). When the policy set by SetPolicy holds a
// UsernameOverTransportAssertion with a UsernameTokenProvider, the envelope carries the username token in its
// header, as WS-Security writes it:
//   <soap:Header>
//     <wsse:Security soap:actor="{ServiceActor, when set}"
//         xmlns:wsse="http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd">
//       <wsse:UsernameToken>
//         <wsse:Username>{user}</wsse:Username>
//         <wsse:Password Type="...username-token-profile-1.0#PasswordText">{password}</wsse:Password>
//       </wsse:UsernameToken>
//     </wsse:Security>
//   </soap:Header>
// (The header is added by GetWriterForMessage, the hook that the framework's SoapHttpClientProtocol.Invoke calls on
// Mono 6.8 and on .NET Framework.) Nothing else of WSE (addressing headers, timestamps, signing) is written.
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Messaging;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3
{
    /// <summary>Stand-in: a SOAP client protocol whose messages carry the policy's username token.</summary>
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private Policy policy;

        public void SetPolicy(Policy policy)
        {
            this.policy = policy;
        }

        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            XmlWriter writer = base.GetWriterForMessage(message, bufferSize);
            if (policy != null)
            {
                // Only the first UsernameOverTransportAssertion that has a provider is used, and
                // every other assertion is ignored. WSE's own client builds its filters from all
                // of a policy's assertions.
                foreach (PolicyAssertion assertion in policy.Assertions)
                {
                    UsernameOverTransportAssertion usernameAssertion = assertion as UsernameOverTransportAssertion;
                    if (usernameAssertion != null && usernameAssertion.UsernameTokenProvider != null)
                    {
                        UsernameToken token = usernameAssertion.UsernameTokenProvider.GetToken();
                        return new SecurityHeaderWriter(writer, token, usernameAssertion.ServiceActor);
                    }
                }
            }
            return writer;
        }
    }
}
