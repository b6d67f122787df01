using System.Net;
using System.Net.Http.Headers;
using HtmlAgilityPack;

namespace SelfEvaluation.Tests;

/// <summary>
/// A browser for the Web Forms site: keeps cookies, follows redirects, and posts a page's form back
/// with its hidden fields (__VIEWSTATE, __EVENTVALIDATION...) and current field values.
/// </summary>
public class Browser
{
    /// <summary>
    /// Every relative path resolves against this base. Because the default ends in "/",
    /// "Login.aspx" resolves under it rather than replacing its last segment.
    /// </summary>
    public static readonly Uri Site = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8180/");

    private readonly HttpClient client;
    public CookieContainer Cookies { get; } = new CookieContainer();

    public Browser()
    {
        // The handler shares the Cookies container, so the sign-in cookie from one request goes
        // with every later one. Redirects are followed, so a Page is always the final response.
        client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = true }) { BaseAddress = Site, Timeout = TimeSpan.FromSeconds(120) };
    }

    /// <summary>Headers sent with every request, as a front proxy would add them.</summary>
    public HttpRequestHeaders Headers => client.DefaultRequestHeaders;

    public Page Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, path));

    /// <summary>Sends a request without following its redirect, to see where it sends.</summary>
    public HttpResponseMessage SendOnce(HttpRequestMessage request)
    {
        // A separate client that shares the same cookie container, so the session still applies,
        // but with redirects off so the 3xx and its Location header stay visible.
        using var once = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = Site };
        return once.Send(request);
    }

    public Page Send(HttpRequestMessage request)
    {
        var response = client.Send(request);
        // The body is read in full and synchronously, so Page can decode it and tests can compare
        // its bytes.
        var body = response.Content.ReadAsByteArrayAsync().Result;
        return new Page(this, response, body);
    }

    public Page Post(string path, IEnumerable<KeyValuePair<string, string>> fields, IDictionary<string, (string Name, byte[] Data)> files = null)
    {
        HttpContent content;
        // Without files the form is URL-encoded. With files it is multipart, because only there
        // can a part carry a file name.
        if (files == null || files.Count == 0)
        {
            content = new FormUrlEncodedContent(fields);
        }
        else
        {
            var multipart = new MultipartFormDataContent();
            // Fields are pairs, not a dictionary, so order and repeated names (several selected
            // options) reach the server as given.
            foreach (var field in fields) multipart.Add(new StringContent(field.Value), field.Key);
            foreach (var file in files)
            {
                var part = new ByteArrayContent(file.Value.Data);
                // Every file goes out as application/octet-stream, whatever its name.
                part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(part, file.Key, file.Value.Name);
            }
            content = multipart;
        }
        return Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = content });
    }

    /// <summary>Signs in through Login.aspx with the given login (any password: the Development environment).</summary>
    public Page SignIn(string login, string password = "password")
    {
        // Posts Login.aspx as a click on btnLogin. The Page returned is wherever the site lands
        // after its redirects.
        return Get("Login.aspx").Submit("btnLogin", new() { ["tbLogin"] = login, ["tbPassword"] = password });
    }
}

public class Page
{
    private readonly Browser browser;
    public HttpResponseMessage Response { get; }
    public byte[] Body { get; }
    public string Html { get; }
    public HtmlDocument Document { get; }
    /// <summary>
    /// The request URI of the final response, after redirects. Tests read it to see where a post
    /// ended up, such as List.aspx after a save.
    /// </summary>
    public Uri Url => Response.RequestMessage.RequestUri;
    public HttpStatusCode Status => Response.StatusCode;

    public Page(Browser browser, HttpResponseMessage response, byte[] body)
    {
        this.browser = browser;
        Response = response;
        Body = body;
        // Always decoded as UTF-8, whatever charset the response declares.
        Html = System.Text.Encoding.UTF8.GetString(body);
        Document = new HtmlDocument();
        Document.LoadHtml(Html);
    }

    /// <summary>The page's visible text, whitespace collapsed.</summary>
    public string Text => System.Text.RegularExpressions.Regex.Replace(HtmlEntity.DeEntitize(Document.DocumentNode.InnerText), @"\s+", " ");

    /// <summary>The first element whose id or name ends with the given server control id.</summary>
    public HtmlNode Find(string controlId) =>
        Document.DocumentNode.Descendants().FirstOrDefault(n => n.NodeType == HtmlNodeType.Element &&
            (IdEndsWith(n.GetAttributeValue("id", null), controlId) || IdEndsWith(n.GetAttributeValue("name", null), controlId)));

    /// <summary>
    /// Web Forms joins naming containers with "_" in ids and "$" in names. Requiring the separator
    /// lets "btnSave" match "ctl00$Main$btnSave" but not "xbtnSave".
    /// </summary>
    private static bool IdEndsWith(string id, string controlId) =>
        id != null && (id == controlId || id.EndsWith("_" + controlId) || id.EndsWith("$" + controlId));

    /// <summary>The full name a server control posts under.</summary>
    public string NameOf(string controlId) =>
        Find(controlId)?.GetAttributeValue("name", null) ?? throw new InvalidOperationException(controlId + " is not on " + Url);

    /// <summary>The form's current values: inputs, checked boxes and radios, selected options, text areas.</summary>
    public List<KeyValuePair<string, string>> FormValues()
    {
        var values = new List<KeyValuePair<string, string>>();
        foreach (var node in Document.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element))
        {
            var name = node.GetAttributeValue("name", null);
            // As browsers do, unnamed and disabled elements are never posted.
            if (name == null || node.Attributes.Contains("disabled")) continue;
            switch (node.Name)
            {
                case "input":
                    var type = node.GetAttributeValue("type", "text").ToLowerInvariant();
                    // No button is ever taken from the page; Submit adds only the clicked one.
                    if (type is "submit" or "button" or "image" or "file" or "reset") break;
                    // An unchecked box or radio is left out entirely. A checked box without a
                    // value posts "on", as browsers do.
                    if ((type is "checkbox" or "radio") && !node.Attributes.Contains("checked")) break;
                    values.Add(new(name, HtmlEntity.DeEntitize(node.GetAttributeValue("value", type == "checkbox" ? "on" : ""))));
                    break;
                case "select":
                    var options = node.Descendants("option").ToList();
                    var selected = options.Where(o => o.Attributes.Contains("selected")).ToList();
                    // As browsers do, a single select with nothing marked posts its first option,
                    // while a multiple select with nothing marked posts nothing.
                    if (selected.Count == 0 && options.Count > 0 && !node.Attributes.Contains("multiple")) selected.Add(options[0]);
                    // An option without a value attribute posts its text.
                    foreach (var option in selected) values.Add(new(name, HtmlEntity.DeEntitize(option.GetAttributeValue("value", option.InnerText))));
                    break;
                case "textarea":
                    // as browsers do, a line break just after <textarea> is not part of the value
                    values.Add(new(name, System.Text.RegularExpressions.Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), "^\r?\n", "")));
                    break;
            }
        }
        return values;
    }

    /// <summary>
    /// Posts the form back as a click on the given button (by server control id), with the given fields
    /// (by server control id, or by full name) set; a checkbox is unticked by setting it to null.
    /// </summary>
    public Page Submit(string buttonId, Dictionary<string, string> fields = null, Dictionary<string, (string Name, byte[] Data)> files = null, string eventTarget = null, string eventArgument = "")
    {
        var values = FormValues();
        foreach (var field in fields ?? new())
        {
            // A key that matches a control on the page becomes that control's full name. Any other
            // key is posted as a full name verbatim.
            var name = Find(field.Key) != null ? NameOf(field.Key) : field.Key;
            // Every value under that name is removed first, so setting a field replaces rather
            // than duplicates it. A null value leaves it removed, which unticks a checkbox.
            values.RemoveAll(v => v.Key == name);
            if (field.Value != null) values.Add(new(name, field.Value));
        }
        if (buttonId != null)
        {
            var button = Find(buttonId) ?? throw new InvalidOperationException(buttonId + " is not on " + Url);
            // The clicked button posts under its name, or under the given id if it has none.
            values.Add(new(button.GetAttributeValue("name", buttonId), HtmlEntity.DeEntitize(button.GetAttributeValue("value", ""))));
        }
        if (eventTarget != null)
        {
            // The page's own hidden __EVENTTARGET and __EVENTARGUMENT are dropped, so exactly one
            // of each is posted.
            values.RemoveAll(v => v.Key is "__EVENTTARGET" or "__EVENTARGUMENT");
            values.Add(new("__EVENTTARGET", eventTarget));
            values.Add(new("__EVENTARGUMENT", eventArgument));
        }
        var postedFiles = files?.ToDictionary(f => Find(f.Key) != null ? NameOf(f.Key) : f.Key, f => f.Value);
        // Only the first form is posted. This throws if the page has no form.
        var form = Document.DocumentNode.Descendants("form").First();
        // A relative action resolves against the current URL. Without an action, the form posts
        // back to the current path and query.
        var action = HtmlEntity.DeEntitize(form.GetAttributeValue("action", Url.PathAndQuery));
        // Only the path and query are posted, so the request goes to the browser's base host.
        return browser.Post(new Uri(Url, action).PathAndQuery, values, postedFiles);
    }

    /// <summary>Posts back as a postback link (__doPostBack) of the given server control id.</summary>
    public Page PostBack(string controlId, string argument = "", Dictionary<string, string> fields = null)
    {
        var node = Find(controlId);
        // The href is entity-decoded before matching "__doPostBack('target','argument')". When it
        // matches, the link's own target and argument are used and the given argument is ignored.
        var link = System.Text.RegularExpressions.Regex.Match(HtmlEntity.DeEntitize(node?.GetAttributeValue("href", "") ?? ""), @"__doPostBack\('([^']*)','([^']*)'\)");
        if (link.Success) return Submit(null, fields, null, link.Groups[1].Value, link.Groups[2].Value);
        // No button is posted. A control that is not on the page is used as the event target
        // verbatim.
        return Submit(null, fields, null, node != null ? NameOf(controlId) : controlId, argument);
    }
}
