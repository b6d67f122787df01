// STAND-IN part of WSE 3.0 (Microsoft.Web.Services3.Messaging, not served here); see ../WebServicesClientProtocol.cs.
// 005's CheckInServiceSoap/PersonPinpointSearchCo.cs names this namespace in a using. This writer is the stand-in's
// own: it passes the SOAP envelope that SoapHttpClientProtocol writes through unchanged, and writes the
// wsse:Security header (with the username token) as the first header of the envelope.
using System;
using System.Xml;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Messaging
{
    internal sealed class SecurityHeaderWriter : XmlWriter
    {
        private const string Soap11Namespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Soap12Namespace = "http://www.w3.org/2003/05/soap-envelope";

        private readonly XmlWriter inner;
        private readonly UsernameToken token;
        private readonly string actor;
        private int depth;
        private bool written;
        private string pendingHeaderNamespace;

        internal SecurityHeaderWriter(XmlWriter inner, UsernameToken token, string actor)
        {
            this.inner = inner;
            this.token = token;
            this.actor = actor;
        }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            FlushPendingHeader();
            bool envelopeChild = depth == 1 && !written && (ns == Soap11Namespace || ns == Soap12Namespace);
            if (envelopeChild && localName == "Body")
            {
                // No header was written: write one holding the security header only.
                inner.WriteStartElement(inner.LookupPrefix(ns), "Header", ns);
                WriteSecurity(ns);
                inner.WriteEndElement();
            }
            inner.WriteStartElement(prefix, localName, ns);
            depth++;
            if (envelopeChild && localName == "Header")
            {
                // The security header goes in as the header's first child, after the header's own attributes.
                pendingHeaderNamespace = ns;
            }
        }

        private void FlushPendingHeader()
        {
            if (pendingHeaderNamespace != null)
            {
                string ns = pendingHeaderNamespace;
                pendingHeaderNamespace = null;
                WriteSecurity(ns);
            }
        }

        private void WriteSecurity(string soapNamespace)
        {
            written = true;
            inner.WriteStartElement("wsse", "Security", UsernameToken.WsseNamespace);
            if (!string.IsNullOrEmpty(actor))
            {
                string name = soapNamespace == Soap12Namespace ? "role" : "actor";
                inner.WriteAttributeString(inner.LookupPrefix(soapNamespace), name, soapNamespace, actor);
            }
            token.WriteTo(inner);
            inner.WriteEndElement();
        }

        public override void WriteEndElement() { FlushPendingHeader(); depth--; inner.WriteEndElement(); }
        public override void WriteFullEndElement() { FlushPendingHeader(); depth--; inner.WriteFullEndElement(); }
        public override void WriteStartAttribute(string prefix, string localName, string ns) { inner.WriteStartAttribute(prefix, localName, ns); }
        public override void WriteEndAttribute() { inner.WriteEndAttribute(); }
        public override void WriteString(string text) { FlushPendingHeader(); inner.WriteString(text); }
        public override void WriteStartDocument() { inner.WriteStartDocument(); }
        public override void WriteStartDocument(bool standalone) { inner.WriteStartDocument(standalone); }
        public override void WriteEndDocument() { inner.WriteEndDocument(); }
        public override void WriteDocType(string name, string pubid, string sysid, string subset) { inner.WriteDocType(name, pubid, sysid, subset); }
        public override void WriteCData(string text) { FlushPendingHeader(); inner.WriteCData(text); }
        public override void WriteComment(string text) { FlushPendingHeader(); inner.WriteComment(text); }
        public override void WriteProcessingInstruction(string name, string text) { FlushPendingHeader(); inner.WriteProcessingInstruction(name, text); }
        public override void WriteEntityRef(string name) { FlushPendingHeader(); inner.WriteEntityRef(name); }
        public override void WriteCharEntity(char ch) { FlushPendingHeader(); inner.WriteCharEntity(ch); }
        public override void WriteWhitespace(string ws) { FlushPendingHeader(); inner.WriteWhitespace(ws); }
        public override void WriteSurrogateCharEntity(char lowChar, char highChar) { FlushPendingHeader(); inner.WriteSurrogateCharEntity(lowChar, highChar); }
        public override void WriteChars(char[] buffer, int index, int count) { FlushPendingHeader(); inner.WriteChars(buffer, index, count); }
        public override void WriteRaw(char[] buffer, int index, int count) { FlushPendingHeader(); inner.WriteRaw(buffer, index, count); }
        public override void WriteRaw(string data) { FlushPendingHeader(); inner.WriteRaw(data); }
        public override void WriteBase64(byte[] buffer, int index, int count) { FlushPendingHeader(); inner.WriteBase64(buffer, index, count); }
        public override WriteState WriteState { get { return inner.WriteState; } }
        public override void Flush() { inner.Flush(); }
        public override string LookupPrefix(string ns) { return inner.LookupPrefix(ns); }
        public override void Close() { inner.Close(); }
    }
}
