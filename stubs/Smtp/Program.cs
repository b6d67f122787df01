// STAND-IN for the SMTP server that EmailHelper sends e-mail to (systemSettings' smtpServer, port 25). It is not a
// mail server: it accepts SMTP on 127.0.0.1 and writes each message it receives, as received (headers and body),
// to a file <n>.eml in the given folder. It delivers nothing.
//   dotnet Smtp.dll --port 25 --out <folder>
using System.Net;
using System.Net.Sockets;
using System.Text;

int port = 25; string folder = "mail";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--out") folder = args[i + 1];
}
Directory.CreateDirectory(folder);
int count = Directory.GetFiles(folder, "*.eml").Length;

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using (client)
    using (var stream = client.GetStream())
    using (var reader = new StreamReader(stream, Encoding.ASCII))
    using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
    {
        writer.WriteLine("220 localhost SMTP stand-in");
        var recipients = new List<string>();
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
            switch (command)
            {
                case "EHLO": writer.WriteLine("250 localhost"); break;
                case "HELO": writer.WriteLine("250 localhost"); break;
                case "MAIL": recipients.Clear(); writer.WriteLine("250 OK"); break;
                case "RCPT": recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim()); writer.WriteLine("250 OK"); break;
                case "DATA":
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    var message = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    var name = Path.Combine(folder, Interlocked.Increment(ref count) + ".eml");
                    File.WriteAllText(name + ".tmp", message.ToString());
                    File.Move(name + ".tmp", name);
                    writer.WriteLine("250 OK");
                    break;
                case "QUIT": writer.WriteLine("221 Bye"); return;
                default: writer.WriteLine("250 OK"); break;
            }
        }
    }
}
