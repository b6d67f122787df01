using System.CodeDom.Compiler;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Security.Principal;
using SelfEvaluation.Plugins.Partners.Helpers;

namespace SelfEvaluation.Plugins.Priraria.Helpers
{
    [GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);
}
