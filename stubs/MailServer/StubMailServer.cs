// Stand-in for the mail providers' servers that SmtpMail163Manager and SmtpMailQQManager use
// (smtp.163.com / smtp.qq.com and pop.163.com / pop.qq.com), on loopback: SMTP with STARTTLS and
// AUTH LOGIN that stores each accepted mail in its recipients' mailboxes, and POP3 over implicit TLS
// (USER, PASS, STAT, LIST, TOP, QUIT) that serves them. Its certificate is self-signed, made at start.
// Run: dotnet run --project stubs/MailServer -- [--smtp PORT] [--pop3 PORT] [--trust] ADDRESS:CODE...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.MailServer
{
    /// <summary>
    /// SMTP (STARTTLS, AUTH LOGIN) and POP3 (implicit TLS) server for the given accounts; ports 0 are chosen at start.
    /// </summary>
    public sealed class StubMailServer : IDisposable
    {
        private readonly Dictionary<string, string> _accounts;
        private readonly Dictionary<string, List<string>> _mailboxes = new(StringComparer.OrdinalIgnoreCase);
        private readonly TcpListener _smtp, _pop3;
        private readonly bool _trust;
        /// <summary>Self-signed for localhost and 127.0.0.1; a new name each start, so no other trusted certificate matches it.</summary>
        private readonly X509Certificate2 _certificate;
        private int _disposed;

        /// <param name="accounts">mail address → code (password) of each mailbox</param>
        /// <param name="trust">adds the certificate to the current user's trusted roots until disposed, as a caller that trusts this server would</param>
        public StubMailServer(IDictionary<string, string> accounts, int smtpPort = 0, int pop3Port = 0, bool trust = false)
        {
            _accounts = new Dictionary<string, string>(accounts, StringComparer.OrdinalIgnoreCase);
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Stub mail server " + Guid.NewGuid(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            using (var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30)))
                _certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
            if (_trust = trust) UseRootStore(store => store.Add(X509CertificateLoader.LoadCertificate(_certificate.RawData)));
            _smtp = Listen(smtpPort, ServeSmtpAsync);
            _pop3 = Listen(pop3Port, ServePop3Async);
        }

        public int SmtpPort => ((IPEndPoint)_smtp.LocalEndpoint).Port;

        public int Pop3Port => ((IPEndPoint)_pop3.LocalEndpoint).Port;

        /// <summary>The mails stored for an address, as received (with the Received line this server adds).</summary>
        public IReadOnlyList<string> Mailbox(string address)
        {
            lock (_mailboxes) return _mailboxes.TryGetValue(address, out var box) ? box.ToArray() : Array.Empty<string>();
        }

        /// <summary>Stores a mail in a mailbox as given, without the Received line SMTP delivery adds, as a mail put there by other means.</summary>
        public void Deliver(string address, string mail)
        {
            lock (_mailboxes) (_mailboxes.TryGetValue(address, out var box) ? box : _mailboxes[address] = new List<string>()).Add(mail);
        }

        private TcpListener Listen(int port, Func<Stream, Task> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                    _ = Task.Run(async () => { using (client) try { await serve(client.GetStream()); } catch (Exception) { } });
                }
            });
            return listener;
        }

        private async Task ServeSmtpAsync(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, true);
            string helo = "unknown";
            string? user = null, from = null;
            var recipients = new List<string>();
            await ReplyAsync(stream, "220 localhost ESMTP stand-in ready");
            for (string? line; (line = await reader.ReadLineAsync()) != null;)
            {
                var (verb, arg) = SplitCommand(line);
                switch (verb)
                {
                    case "EHLO":
                    case "HELO":
                        helo = arg;
                        // Only AUTH LOGIN is offered, and only after STARTTLS, because SMTP here
                        // has no implicit-TLS mode, unlike the providers' servers, which also take
                        // SMTP over TLS from the first byte on port 465.
                        await ReplyAsync(stream, stream is SslStream ? "250-localhost\r\n250 AUTH LOGIN" : "250-localhost\r\n250 STARTTLS");
                        break;
                    case "STARTTLS":
                        await ReplyAsync(stream, "220 Ready to start TLS");
                        var ssl = new SslStream(stream);
                        await ssl.AuthenticateAsServerAsync(_certificate);
                        (stream, reader) = (ssl, new StreamReader(ssl, Encoding.UTF8, false, 4096, true));
                        break;
                    case "AUTH" when stream is SslStream && arg.StartsWith("LOGIN", StringComparison.OrdinalIgnoreCase):
                        var name = arg.Length > 6 ? arg.Substring(6) : await ChallengeAsync(stream, reader, "VXNlcm5hbWU6");
                        var code = await ChallengeAsync(stream, reader, "UGFzc3dvcmQ6");
                        user = FromBase64(name);
                        var ok = _accounts.TryGetValue(user, out var expected) && expected == FromBase64(code);
                        if (!ok) user = null;
                        await ReplyAsync(stream, ok ? "235 Authentication successful" : "535 Authentication failed");
                        break;
                    case "MAIL" when user == null:
                        await ReplyAsync(stream, "530 Authentication required");
                        break;
                    case "MAIL":
                        (from, recipients) = (AddressOf(arg), new List<string>());
                        await ReplyAsync(stream, "250 OK");
                        break;
                    // A recipient is accepted only if it is one of this server's accounts, and
                    // mail reaches no one else, whereas a provider's server relays an
                    // authenticated user's mail to outside addresses too.
                    case "RCPT" when from != null:
                        var to = AddressOf(arg);
                        var known = _accounts.ContainsKey(to);
                        if (known) recipients.Add(to);
                        await ReplyAsync(stream, known ? "250 OK" : "550 No such user: " + to);
                        break;
                    case "DATA" when recipients.Count > 0:
                        await ReplyAsync(stream, "354 End data with <CR><LF>.<CR><LF>");
                        var mail = new StringBuilder($"Received: from {helo} by localhost with ESMTPSA; {DateTime.UtcNow:r}\r\n");
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                            mail.Append(line.StartsWith('.') ? line.Substring(1) : line).Append("\r\n");
                        lock (_mailboxes)
                            foreach (var recipient in recipients)
                                (_mailboxes.TryGetValue(recipient, out var box) ? box : _mailboxes[recipient] = new List<string>()).Add(mail.ToString());
                        (from, recipients) = (null, new List<string>());
                        await ReplyAsync(stream, "250 OK queued");
                        break;
                    case "RSET":
                    case "NOOP":
                        if (verb == "RSET") (from, recipients) = (null, new List<string>());
                        await ReplyAsync(stream, "250 OK");
                        break;
                    case "QUIT":
                        await ReplyAsync(stream, "221 Bye");
                        return;
                    default:
                        await ReplyAsync(stream, "503 Bad command or sequence: " + verb);
                        break;
                }
            }
        }

        private async Task ServePop3Async(Stream stream)
        {
            var ssl = new SslStream(stream);
            await ssl.AuthenticateAsServerAsync(_certificate);
            var reader = new StreamReader(ssl, Encoding.UTF8, false, 4096, true);
            string? user = null;
            string[]? box = null;
            await ReplyAsync(ssl, "+OK stand-in POP3 ready");
            for (string? line; (line = await reader.ReadLineAsync()) != null;)
            {
                var (verb, arg) = SplitCommand(line);
                var args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var message = box != null && args.Length > 0 && int.TryParse(args[0], out var n) && n >= 1 && n <= box.Length ? box[n - 1] : null;
                string reply;
                // Only USER, PASS, STAT, LIST, TOP and QUIT are served, so RETR and DELE get -ERR
                // here and mail is never removed from a mailbox, unlike standard POP3 servers, the
                // providers' included, which carry out both commands.
                if (verb == "QUIT") { await ReplyAsync(ssl, "+OK Bye"); return; }
                else if (box == null && verb == "USER") (user, reply) = (arg, "+OK");
                else if (box == null && verb == "PASS" && user != null)
                {
                    var ok = _accounts.TryGetValue(user, out var expected) && expected == arg;
                    box = ok ? Mailbox(user).ToArray() : null;
                    reply = ok ? $"+OK {box!.Length} messages" : "-ERR Invalid login";
                }
                else if (box != null && verb == "STAT") reply = $"+OK {box.Length} {box.Sum(Size)}";
                else if (box != null && verb == "LIST" && args.Length == 0)
                    reply = $"+OK {box.Length} messages\r\n" + string.Concat(box.Select((m, i) => $"{i + 1} {Size(m)}\r\n")) + ".";
                else if (message != null && verb == "LIST") reply = $"+OK {args[0]} {Size(message)}";
                else if (message != null && verb == "TOP" && args.Length == 2 && int.TryParse(args[1], out var bodyLines))
                {
                    var lines = message.Split("\r\n");
                    var headerEnd = Array.IndexOf(lines, "");
                    var shown = lines.Take(Math.Min(lines.Length - 1, headerEnd < 0 ? int.MaxValue : headerEnd + 1 + bodyLines));
                    reply = "+OK\r\n" + string.Concat(shown.Select(l => (l.StartsWith('.') ? "." : "") + l + "\r\n")) + ".";
                }
                else reply = "-ERR " + (box == null ? "Not logged in or bad command" : "No such message or bad command");
                await ReplyAsync(ssl, reply);
            }
        }

        private static int Size(string message) => Encoding.UTF8.GetByteCount(message);

        private static (string Verb, string Arg) SplitCommand(string line)
        {
            var space = line.IndexOf(' ');
            return space < 0 ? (line.Trim().ToUpperInvariant(), "") : (line.Substring(0, space).ToUpperInvariant(), line.Substring(space + 1).Trim());
        }

        /// <summary>"FROM:&lt;a@b.c&gt; SIZE=1" → a@b.c</summary>
        private static string AddressOf(string arg)
        {
            var start = arg.IndexOf('<');
            var end = arg.IndexOf('>', start + 1);
            return start < 0 || end < 0 ? arg.Substring(arg.IndexOf(':') + 1).Trim() : arg.Substring(start + 1, end - start - 1);
        }

        private static string FromBase64(string value)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(value.Trim())); } catch (FormatException) { return ""; }
        }

        private static async Task<string> ChallengeAsync(Stream stream, StreamReader reader, string challenge)
        {
            await ReplyAsync(stream, "334 " + challenge);
            return await reader.ReadLineAsync() ?? "";
        }

        /// <summary>Each reply goes out in one write, so it arrives in one TLS record.</summary>
        private static async Task ReplyAsync(Stream stream, string reply)
        {
            await stream.WriteAsync(Encoding.UTF8.GetBytes(reply + "\r\n"));
            await stream.FlushAsync();
        }

        private static void UseRootStore(Action<X509Store> action)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            action(store);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
            _smtp.Stop();
            _pop3.Stop();
            if (_trust) UseRootStore(store => store.Remove(_certificate));
            _certificate.Dispose();
        }

        /// <summary>Prints the ports and runs the server until Ctrl+C or SIGTERM.</summary>
        public static void Main(string[] args)
        {
            int Port(string option) => Array.IndexOf(args, option) is var i and >= 0 ? int.Parse(args[i + 1]) : 0;
            var accounts = args.Where(a => a.Contains('@') && a.Contains(':')).ToDictionary(a => a.Substring(0, a.LastIndexOf(':')), a => a.Substring(a.LastIndexOf(':') + 1));
            using var server = new StubMailServer(accounts, Port("--smtp"), Port("--pop3"), args.Contains("--trust"));
            using var stop = new ManualResetEventSlim();
            using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            Console.WriteLine($"SMTP (STARTTLS) on 127.0.0.1:{server.SmtpPort}, POP3 (TLS) on 127.0.0.1:{server.Pop3Port}, accounts: {string.Join(", ", accounts.Keys)}. Ctrl+C stops it.");
            stop.Wait();
        }
    }
}
