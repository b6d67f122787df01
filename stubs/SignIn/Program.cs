// STAND-IN for the sign-in web service (the WSE 3.0 "AuthenticationService") that the plugins' SecurityHelpers call
// through the generated proxies in Production. It is not the real service: it answers the proxy's one SOAP call,
// Authenticate(ConsumerApplicationID), on http://127.0.0.1:PORT/, with true when the WS-Security username token of
// the request names a login and password listed in the users file, and false otherwise.
//   dotnet SignIn.dll --port 8099 --users users.txt
// The users file holds one "login password" pair a line (# starts a comment). A domain written before the login in
// the token ("corpdomain\jdoe", as the SecurityHelpers write it) is not part of the login.
// The proxies are pointed here by the appSettings entry AuthenticationServiceUrl of Web.config.
using System.Net;
using System.Text;
using System.Xml.Linq;

string port = "8099", usersFile = "users.txt";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = args[i + 1];
    else if (args[i] == "--users") usersFile = args[i + 1];
}

var users = File.ReadAllLines(usersFile)
    .Select(line => line.Trim())
    .Where(line => line.Length > 0 && !line.StartsWith("#"))
    .Select(line => line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries))
    .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "", StringComparer.OrdinalIgnoreCase);

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
while (true)
{
    var context = listener.GetContext();
    string answer;
    try
    {
        var envelope = XDocument.Load(context.Request.InputStream);
        var username = envelope.Descendants().FirstOrDefault(e => e.Name.LocalName == "Username")?.Value ?? "";
        var password = envelope.Descendants().FirstOrDefault(e => e.Name.LocalName == "Password")?.Value ?? "";
        var call = envelope.Descendants(soap + "Body").Elements().First();
        var login = username.Contains('\\') ? username.Substring(username.LastIndexOf('\\') + 1) : username;
        bool valid = users.TryGetValue(login, out var expected) && expected == password;
        Console.WriteLine($"{call.Name.LocalName} for {login}: {valid}");

        XNamespace ns = call.Name.Namespace;
        answer = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
            new XElement(soap + "Body",
                new XElement(ns + (call.Name.LocalName + "Response"),
                    new XElement(ns + (call.Name.LocalName + "Result"), valid ? "true" : "false"))))).ToString();
        context.Response.StatusCode = 200;
    }
    catch (Exception ex)
    {
        answer = new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body",
            new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message))))).ToString();
        context.Response.StatusCode = 500;
    }
    var bytes = Encoding.UTF8.GetBytes(answer);
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}
