using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Mails.Contracts;
using IxdaLia.Pure.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Mails
{
    /// <summary>
    /// Smtp邮件管理器
    /// </summary>
    public abstract class SmtpMailManagerBase : EmailManagerBase
    {
        /// <summary>
        /// One SmtpClient lives as long as the manager; it is built from the host and port the
        /// subclass overrides.
        /// </summary>
        private SmtpClient _mailClient;
        private MailMessage _message;

        /// <summary>
        /// Code-page charsets such as GB2312/GBK, common in received mail, are known to
        /// Encoding.GetEncoding once their provider is registered.
        /// </summary>
        static SmtpMailManagerBase() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        /// <summary>
        /// 初始化<see cref="SmtpMailManagerBase"/>的新实例
        /// </summary>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected SmtpMailManagerBase(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
            // Calls virtual SendServiceHost and SendServicePort from the constructor; the
            // overrides return constants, so they are safe before subclass fields exist.
            _mailClient = new SmtpClient(SendServiceHost, SendServicePort);
        }


        /// <summary>
        /// 初始化<see cref="SmtpMailManagerBase"/>的新实例
        /// </summary>
        /// <param name="userName">用户邮箱</param>
        /// <param name="authorizedCode">授权码</param>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected SmtpMailManagerBase(string userName, string authorizedCode, bool throwWhenExceptionOccurredEvent = false)
            : base(userName, authorizedCode, throwWhenExceptionOccurredEvent)
        {
            _mailClient = new SmtpClient(SendServiceHost, SendServicePort);
        }

        #region Receive

        /// <summary>
        /// 获取邮件
        /// </summary>
        protected override Task<MailResponseResult> GetMailMessageAsyncCore() => Task.Run(() =>
        {
            // Any failure, including a bad login, ends up as a failed MailResponseResult plus
            // OnException instead of a thrown exception.
            try
            {
                var popServer = ReceiveServiceHost;
                AppUtils.AssertNotNull(_currentCredentials, nameof(_currentCredentials));
                var mailAddress = _currentCredentials.UserName;
                var authorizedCode = _currentCredentials.Password;
                // POP3 over TLS from the first byte (port 995); SslStream's second argument keeps
                // the inner stream open, and the TcpClient using block closes it.
                using (var tcpClient = new TcpClient(popServer, ReceiveServicePort))
                    using (var sslStream = new SslStream(tcpClient.GetStream(), true))
                    {
                        // The TLS handshake must finish before USER/PASS so the code is never sent
                        // in plain text.
                        sslStream.AuthenticateAsClient(popServer);
                        // The server's greeting comes first and is read up to its line end, so each reply read
                        // after it is the one to its command.
                        var greeting = new byte[1];
                        do sslStream.ReadExactly(greeting); while (greeting[0] != '\n');
                        var retStr = SendPopAndRead(sslStream, "user " + mailAddress);
                        // A wrong code may only show up on the next command, so STAT is the step
                        // that tells a failed login apart.
                        retStr = SendPopAndRead(sslStream, "pass " + authorizedCode);
                        try
                        {
                            retStr = SendPopAndRead(sslStream, "stat");
                        }
                        catch (Exception e)
                        {
                            // A STAT failure is wrapped as an access error with a hint about the
                            // user name and code.
                            throw new UnauthorizedAccessException("请检查用户名和授权码", e);
                        }
                        var lst = GetMails(sslStream);
                        var mails = new System.Collections.Generic.List<MailOutDto>();
                        // Walks the list backwards so the highest-numbered messages, usually the
                        // newest, come first.
                        for (int i = lst.Count - 1; i >= 0; i--)
                        {
                            var retIdStr = lst[i].Split(' ');
                            // TOP n 1 fetches the headers plus one body line, read up to the
                            // closing "." line in reads of up to 4096 bytes.
                            var cMailStr = GetContent(sslStream, "top " + retIdStr[0] + " 1", 4096);
                            var (froms, tos, ccs, subject, date) = GetHeader(cMailStr);
                            // Only headers are read, so the body is a fixed placeholder text and
                            // the HTML body is empty.
                            var mail = new MailOutDto(retIdStr[0], froms, tos, date, subject, "内容为空", string.Empty);
                            foreach (var item in ccs) mail.TryAddCC(item);
                            mails.Add(mail);
                        }
                        var mailResp = new MailResponseResult(true);
                        mailResp.PopMails.AddRange(mails);
                        return mailResp;
                    } // using
            }
            catch (Exception e) { OnException(Name, e); return new MailResponseResult(false) { ErrorMessage = e.Message }; }
        });

        /// <summary>
        /// 获取传入邮件
        /// </summary>
        protected abstract System.Collections.Generic.List<string> GetMails(SslStream sslStream);

        /// <summary>
        /// 获取邮件内容
        /// </summary>
        protected virtual string GetContent(SslStream sslStream, string text, int byteLen = 1024, bool isNewLine = true) => SendPopAndRead(sslStream, text, byteLen, isNewLine);
        /// <summary>
        /// 发送命令，并读取回执
        /// </summary>
        protected string SendPopAndRead(SslStream sslStream, string text, int byteLen = 256, bool isNewLine = true)
        {
            // POP3 commands must end with a line break, so it is added unless the caller turns it
            // off.
            if (isNewLine) text += AppStatics.NewLineChars;
            byte[] buf = Encoding.ASCII.GetBytes(text); // to byte array
            sslStream.Write(buf, 0, buf.Length);
            byte[] reader = new byte[byteLen];
            // Reads of at most byteLen bytes go on up to the end of the reply's line; a multi-line
            // reply (LIST without an argument, TOP) goes on up to its closing "." line, unless it is "-ERR".
            var multiLine = text.StartsWith("top ", StringComparison.OrdinalIgnoreCase) || text.Trim().Equals("list", StringComparison.OrdinalIgnoreCase);
            var received = new System.IO.MemoryStream();
            string ret;
            int retLen;
            do
            {
                retLen = sslStream.Read(reader, 0, reader.Length);
                received.Write(reader, 0, retLen);
                ret = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
            }
            while (retLen > 0 && (!ret.EndsWith("\r\n") || multiLine && !ret.StartsWith("-ERR") && !ret.EndsWith("\r\n.\r\n")));
            // POP3 marks failure with a "-ERR" prefix, which is turned into an exception here.
            if (ret.StartsWith("-ERR")) throw new Exception("读取错误:" + ret);
            return ret;
        }

        /// <summary>
        /// Picks Date, From, To, Subject and Cc out of a TOP reply; missing headers give empty
        /// lists, an empty subject and default(DateTime).
        /// </summary>
        private (System.Collections.Generic.IEnumerable<string> froms, System.Collections.Generic.IEnumerable<string> tos, System.Collections.Generic.IEnumerable<string> ccs, string subject, System.DateTime date) GetHeader(string text)
        {
            // A line that starts with a space or a tab continues the header above it, so it is
            // joined to that header first.
            var lines = text.Replace("\r\n ", " ").Replace("\r\n\t", "\t").Split(new[] { "\r\n", AppStatics.NewLineChars }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Drops the "+OK" status line and, after it, the last line (the closing dot).
            lines.RemoveAt(0);
            lines.RemoveAt(lines.Count - 1);
            var date = default(DateTime);
            System.Collections.Generic.IList<string> froms = new System.Collections.Generic.List<string>();
            System.Collections.Generic.IList<string> tos = new System.Collections.Generic.List<string>();
            var subject = string.Empty;
            System.Collections.Generic.IList<string> ccs = new System.Collections.Generic.List<string>();
            for (int i = 0; i < lines.Count; i++)
            {
                // A trailing comment such as "(CST)" after the zone is dropped before parsing.
                if (lines[i].StartsWith("Date: "))
                    date = DateTime.Parse(Regex.Replace(lines[i].Substring("Date: ".Length), @"\s*\([^)]*\)\s*$", string.Empty));
                // Addresses are taken from the header as sent: an encoded display name is left
                // encoded, so a comma in it cannot split the address list.
                else if (lines[i].StartsWith("From: "))
                    froms = ParseAddresses(lines[i].Substring("From: ".Length));
                else if (lines[i].StartsWith("To: "))
                    tos = ParseAddresses(lines[i].Substring("To: ".Length));
                else if (lines[i].StartsWith("Subject: "))
                    subject = Decode(lines[i].Substring("Subject: ".Length));
                else if (lines[i].StartsWith("Cc: "))
                    ccs = ParseAddresses(lines[i].Substring("Cc: ".Length));
            }
            return (froms, tos, ccs, subject, date);
        }

        #endregion

        #region Send

        /// <summary>
        /// 启动时
        /// </summary>
        /// <returns>AsyncOperationStatus.Succeeded</returns>
        protected override Task StartAsyncCore() => Task.Run(() =>
        {
            // SSL must be on before sending; the provider hosts expect an encrypted connection.
            _mailClient.EnableSsl = true;
            // Timeout is in milliseconds: 30000 is 30 seconds per send.
            _mailClient.Timeout = 30000;
            _mailClient.Credentials = AppUtils.AssertNotNull(_currentCredentials, nameof(_currentCredentials));
        });


        /// <summary>
        /// 初始化<see cref="_message"/>
        /// </summary>
        /// <exception cref="AssertionException"></exception>
        protected override Task InitMessageAsync(MailInDto mail) => Task.Run(() =>
        {
            // The first recipient goes into the constructor and the rest are added after; mail.Tos
            // must not be empty, or First throws.
            _message = new MailMessage(mail.From, mail.Tos.First(), mail.Subject, mail.Body);
            _message.IsBodyHtml = mail.IsHtmlBody;
            _message.BodyEncoding = mail.Encoding;
            foreach (var item in mail.Tos.Skip(1)) _message.To.Add(item);
            foreach (var item in mail.CCs) _message.CC.Add(new MailAddress(item));
            foreach (var item in mail.BCCs) _message.Bcc.Add(new MailAddress(item));
            // The message takes the mail's attachments and views themselves, so disposing _message
            // also disposes them.
            foreach (var item in mail.Attachments) _message.Attachments.Add(item);
            foreach (var item in mail.AlternateViews) _message.AlternateViews.Add(item);
        });

        /// <summary>
        /// 异步操作的实现
        /// </summary>
        /// <remarks><see cref="EmailManagerBase.SendAsync(MailInDto)"/>和派生类已实现了异常监控和终止</remarks>
        protected override Task SendAsyncCore()
        {
            // SendMailAsync does not raise SendCompleted, so the mail goes through SendAsync, whose
            // SendCompleted reaches the callers' handlers and then ends the returned task.
            var sent = new TaskCompletionSource();
            SendCompletedEventHandler? done = null;
            _mailClient.SendCompleted += done = (sender, args) =>
            {
                _mailClient.SendCompleted -= done;
                if (args.Error != null) sent.TrySetException(args.Error); else if (args.Cancelled) sent.TrySetCanceled(); else sent.TrySetResult();
            };
            _mailClient.SendAsync(AppUtils.AssertNotNull(_message, nameof(_message)), null);
            return sent.Task;
        }


        #region CompleteEvent Field, CompleteEvent Method, Adapt Method

        /// <summary>
        /// 该电子邮件已发送完毕或被取消时发生。
        /// </summary>
        /// <remarks>第二个参数为服务相关</remarks>
        public override event Action<object, AsyncCompletedEventArgs> SendCompletedEventHandler
        {
            // Adapt makes equal delegates for the same action, so remove finds the one add attached.
            add => _mailClient.SendCompleted += Adapt(value);
            remove => _mailClient.SendCompleted -= Adapt(value);
        }

        private SendCompletedEventHandler? Adapt(Action<object, AsyncCompletedEventArgs> action) =>
            action == null ? null : new SendCompletedEventHandler(action.Invoke);
        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void DisposeCore()
        {
            // The message is disposed before the client and base clean-up; both fields are cleared
            // so a second dispose does nothing.
            _message?.Dispose();
            _message = null;
            _mailClient?.Dispose();
            _mailClient = null;
            base.DisposeCore();
        }

        #endregion

        /// <summary>
        /// The addresses of an address header, also in the "Name &lt;address&gt;" form.
        /// </summary>
        internal static System.Collections.Generic.IList<string> ParseAddresses(string value)
        {
            var addresses = new MailAddressCollection();
            addresses.Add(value);
            return addresses.Select(i => i.Address).ToArray();
        }

        /// <summary>
        /// Decodes each RFC 2047 encoded word such as "=?utf-8?B?...?=" on its own (B or Q, in
        /// either case); the white space between two encoded words is dropped, other text is kept.
        /// </summary>
        internal static string Decode(string value) =>
            Regex.Replace(Regex.Replace(value, @"(?<=\?=)\s+(?==\?)", string.Empty), @"=\?[^?\s]+\?[BbQq]\?[^?\s]*\?=", m => DecodeWord(m.Value));

        /// <summary>
        /// Decodes one RFC 2047 encoded word; input that does not start with "=?" is returned unchanged.
        /// </summary>
        private static string DecodeWord(string value)
        {
            var charset = @"utf-8";
            // Only a value that starts with "=?" is treated as encoded.
            if (value.IndexOf("=?") == 0)
            {
                string marker = "";
                if (value.Contains("?B?"))
                {
                    marker = "?B?";
                    charset = GetStr(value, "=?", marker);
                }
                if (value.Contains("?b?"))
                {
                    marker = "?b?";
                    charset = GetStr(value, "=?", marker);
                }
                if (value.Contains("?Q?"))
                {
                    marker = "?Q?";
                    charset = GetStr(value, "=?", marker);
                }
                if (value.Contains("?q?"))
                {
                    marker = "?q?";
                    charset = GetStr(value, "=?", marker);
                }

                if (marker != "")
                {
                    string lastValue = "";
                    int lastIndex = value.LastIndexOf("?=");
                    // Text after the last "?=" is kept and appended to the decoded part.
                    if (lastIndex != (value.TrimEnd().Length - 2))
                    {
                        lastValue = value.Substring(lastIndex + 2);
                    }
                    // Takes the text between the marker and the word's closing "?=".
                    string encodedText = GetStr(value, marker, "?=");

                    if (marker.ToLower().Contains("b"))
                    {
                        return Encoding.GetEncoding(charset).GetString(Convert.FromBase64String(encodedText)) + lastValue;//设置编码格式并反转为Base64算法    
                    }

                    //进行非字节字符串处理
                    else if (marker.ToLower().Contains("q"))
                    {
                        // In a Q word "_" stands for a space.
                        return DecodeData(encodedText.Replace('_', ' '), charset) + lastValue;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Quoted-printable decoding: "=4E" gives byte 0x4E, "=" before CRLF is a soft break, and
        /// bare CR or LF is dropped.
        /// </summary>
        internal static string DecodeData(string data, string charset)
        {
            // Decoded output never has more bytes than input characters, so data.Length is always
            // large enough.
            byte[] bytes = new byte[data.Length];
            int len = 0;
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                if (c == '=')
                {
                    i++;
                    if (i < data.Length && (char.IsDigit(data[i]) || char.IsLetter(data[i])))
                    {
                        // Reads two hex digits and moves i past the first; the loop step skips the
                        // second.
                        bytes[len++] = byte.Parse(data.Substring(i++, 2),
                            System.Globalization.NumberStyles.HexNumber);
                        continue;
                    }
                    if (i < data.Length && data[i] == '\r' && i + 1 < data.Length && data[i + 1] == '\n')//去掉编码数据中无用的回车换行符
                    {
                        i++;
                        continue;
                    }
                }
                if (c != '\r' && c != '\n')//去掉编码数据中无用的回车换行符
                {
                    bytes[len++] = (byte)c;
                }
            }
            return Encoding.GetEncoding(charset).GetString(bytes, 0, len);//编码数据
        }

        /// <summary>
        /// 取得txt中第一个start和最后一个end之间的字符串,不存在返回txt
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        internal static string GetStr(string txt, string start, string end)
        {
            // The end marker is searched from the back, so with "=?" and "?B?" the charset is
            // whatever lies between them.
            int s = txt.IndexOf(start);
            int e = txt.LastIndexOf(end);
            if (s == -1 || e == -1) return txt;
            return txt.Substring(s + start.Length, e - s - start.Length);
        }

    }
}
