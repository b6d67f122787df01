// STAND-IN for WSE 3.0's username token (Microsoft.Web.Services3.Security.Tokens, not served here); see
// ../../WebServicesClientProtocol.cs. 002's SecurityHelpers names this namespace in a using; the token is what
// UsernameTokenProvider gives and what goes into the wsse:Security header.
using System.Xml;

namespace Microsoft.Web.Services3.Security.Tokens
{
    /// <summary>Stand-in: a WS-Security username token with its password in clear text.</summary>
    public class UsernameToken
    {
        internal const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        internal const string PasswordTextType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";

        internal UsernameToken(string username, string password)
        {
            Username = username;
            Password = password;
        }

        internal string Username { get; private set; }

        internal string Password { get; private set; }

        internal void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("wsse", "UsernameToken", WsseNamespace);
            writer.WriteElementString("wsse", "Username", WsseNamespace, Username ?? string.Empty);
            writer.WriteStartElement("wsse", "Password", WsseNamespace);
            writer.WriteAttributeString("Type", PasswordTextType);
            // The password always goes out as PasswordText. Unlike WSE's PasswordOption, there is
            // no choice to send it hashed or to leave it out.
            writer.WriteString(Password ?? string.Empty);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
