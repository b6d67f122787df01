/*
 * Extends the ASP.NET browser capabilities factory so that requests processed through its WebKit
 * branch get their capability dictionary marked as keeping scroll position across postbacks. The
 * WebKit override hands the headers and capabilities to a private step that writes that one entry.
 * Custom capability configuration does nothing, and matched-header population defers to the base
 * class.
 */
namespace ASP {
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Security;
    using System.Web;
    using System.Web.Mobile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Serialization;
    using System.Web.Configuration;
    using System.Web.UI.WebControls.Adapters;
    
    
    public class ApplicationBrowserCapabilitiesFactory : System.Web.Configuration.BrowserCapabilitiesFactory {
        
        public override void ConfigureCustomCapabilities(NameValueCollection headers, System.Web.HttpBrowserCapabilities browserCaps) {
        }
        
        protected override void WebkitProcessBrowsers(bool ignoreApplicationBrowsers, NameValueCollection headers, System.Web.HttpBrowserCapabilities browserCaps) {
            WebkitrefbrowseridAProcess(headers, browserCaps);
        }
        
        private bool WebkitrefbrowseridAProcess(NameValueCollection headers, System.Web.HttpBrowserCapabilities browserCaps) {
            IDictionary resultDictionary = browserCaps.Capabilities;
            // The value is stored as the string "true", overwriting any earlier entry under this
            // key for the request.
            resultDictionary[@"supportsMaintainScrollPositionOnPostback"] = @"true";
            return true;
        }
        
        protected override void PopulateMatchedHeaders(IDictionary dictionary) {
            base.PopulateMatchedHeaders(dictionary);
        }
    }
}
