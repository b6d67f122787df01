using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Messaging;
using SelfEvaluation.Plugins.Partners.Helpers;
namespace SelfEvaluation.Plugins.Galrovia.Helpers
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);

}
