// Stand-in for the SMTP server of the notification service (Ixvavik.Notification.MailSender, settings
// SMTPSettings Server/Port). It speaks enough SMTP for System.Net.Mail.SmtpClient: EHLO/HELO, AUTH LOGIN/PLAIN
// (any credentials are accepted), MAIL, RCPT, DATA, RSET, NOOP, QUIT; STARTTLS is refused, so EnableSsl must
// be false. Each mail is written as <folder>/<time>-<n>.eml: envelope lines (X-Envelope-From/-To) followed by
// the message as received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Nornenia.MailServer.Stub
{
    public class MailServer
    {
        private readonly TcpListener _listener;
        private readonly string _folder;
        private int _count;

        public MailServer(int port, string folder)
        {
            _folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(_folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            MailServer server = new MailServer(port, args.Length > 1 ? args[1] : "mail");
            server.Start();
            Console.WriteLine("SMTP stand-in on 127.0.0.1:{0}, mails go to {1}", server.Port, server._folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                string from = null;
                List<string> to = new List<string>();
                writer.WriteLine("220 localhost SMTP stand-in ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                            writer.WriteLine("250-localhost");
                            writer.WriteLine("250-AUTH LOGIN PLAIN");
                            writer.WriteLine("250 8BITMIME");
                            break;
                        case "HELO":
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        case "AUTH":
                            // AUTH LOGIN asks for user and password; AUTH PLAIN may carry them or ask once.
                            string[] parts = line.Split(' ');
                            if (parts.Length > 1 && parts[1].ToUpperInvariant() == "LOGIN")
                            {
                                if (parts.Length < 3) { writer.WriteLine("334 VXNlcm5hbWU6"); reader.ReadLine(); }
                                writer.WriteLine("334 UGFzc3dvcmQ6");
                                reader.ReadLine();
                            }
                            else if (parts.Length < 3)
                            {
                                writer.WriteLine("334 ");
                                reader.ReadLine();
                            }
                            writer.WriteLine("235 Authentication successful");
                            break;
                        // A second MAIL inside an open transaction replaces the sender and drops
                        // the recipients here, where an RFC 5321 server answers 503.
                        case "MAIL":
                            from = Address(line);
                            to.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        // RCPT is accepted even before any MAIL, whereas RFC 5321 calls for a 503
                        // bad-sequence reply in that case.
                        case "RCPT":
                            to.Add(Address(line));
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            if (from == null || to.Count == 0) { writer.WriteLine("503 MAIL and RCPT first"); break; }
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            StringBuilder data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            Store(from, to, data.ToString());
                            from = null;
                            to.Clear();
                            writer.WriteLine("250 OK stored");
                            break;
                        case "RSET":
                            from = null;
                            to.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private static string Address(string line)
        {
            int start = line.IndexOf('<'), end = line.IndexOf('>');
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        private void Store(string from, List<string> to, string data)
        {
            string name = string.Format("{0:yyyyMMdd-HHmmss-fff}-{1}.eml", DateTime.Now, Interlocked.Increment(ref _count));
            string header = "X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n";
            string tmp = Path.Combine(_folder, name + ".tmp");
            File.WriteAllText(tmp, header + data, new UTF8Encoding(false));
            File.Move(tmp, Path.Combine(_folder, name));
        }
    }
}
