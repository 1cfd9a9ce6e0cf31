/*
 * Tests sending and reading mail through the two provider managers, pointed at a local server that
 * holds a code for each mailbox and lets tests read and seed mailboxes. Sending is checked for To,
 * Cc and Bcc delivery, the body type and the SendCompleted event. Reading is checked, for both
 * providers, on order, decoded headers, dates and long folded headers. Failures are expected
 * through the exception event, not as thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using IxdaLia.Pure.Mails;
using IxdaLia.Pure.Mails.Contracts;
using Stubs.MailServer;
using Xunit;

namespace IxdaLia.Tests
{
    /// <summary>The mail managers against the stand-in mail server (stubs/MailServer), whose certificate each test trusts.</summary>
    public class MailTests
    {
        /// <summary>
        /// Keeps SmtpMail163Manager's behavior but overrides its four host and port properties to
        /// reach the local server, SMTP by IP and POP3 by host name.
        /// </summary>
        private sealed class Local163(StubMailServer s, string user, string code) : SmtpMail163Manager(user, code)
        {
            public override string SendServiceHost => "127.0.0.1";
            public override int SendServicePort => s.SmtpPort;
            public override string ReceiveServiceHost => "localhost";
            public override int ReceiveServicePort => s.Pop3Port;
        }

        /// <summary>
        /// Same redirection for SmtpMailQQManager.
        /// </summary>
        private sealed class LocalQQ(StubMailServer s, string user, string code) : SmtpMailQQManager(user, code)
        {
            public override string SendServiceHost => "127.0.0.1";
            public override int SendServicePort => s.SmtpPort;
            public override string ReceiveServiceHost => "localhost";
            public override int ReceiveServicePort => s.Pop3Port;
        }

        /// <summary>
        /// Four mailboxes, each with its own code; a login with any other code fails, as the
        /// failure test shows.
        /// </summary>
        private static StubMailServer Server() => new(new Dictionary<string, string>
        { ["sender@163.com"] = "c1", ["reader@163.com"] = "c2", ["12345@qq.com"] = "c3", ["23456@qq.com"] = "c4" }, trust: true);

        /// <summary>
        /// Collects every exception the manager reports through its event, so tests can assert that
        /// there are none or count them.
        /// </summary>
        private static List<Exception> Errors(IEmailManager manager)
        {
            var errors = new List<Exception>();
            manager.ExceptionOccurredEventHandler += (name, e) => errors.Add(e);
            return errors;
        }

        [Fact]
        public async Task Send_ReachesToCcAndBcc_AndRaisesSendCompletedUntilRemoved()
        {
            using var server = Server();
            using var manager = new Local163(server, "sender@163.com", "c1");
            var errors = Errors(manager);
            var completed = 0;
            // A successful send adds 1 and a failed one adds 100, so the total shows both how many
            // completions fired and whether any of them failed.
            Action<object, AsyncCompletedEventArgs> handler = (_, e) => completed += e.Error == null ? 1 : 100;
            manager.SendCompletedEventHandler += handler;
            var mail = new MailInDto(new[] { "sender@163.com" }, new[] { "reader@163.com" }, "html", string.Empty, "<b>hi</b>");
            mail.TryAddCC("12345@qq.com");
            mail.TryAddBCC("23456@qq.com");
            await manager.SendAsync(mail);
            // Checked right after the await, so the event must have fired by the time SendAsync
            // completes.
            Assert.Equal(1, completed);
            manager.SendCompletedEventHandler -= handler;
            // The handler is removed, so this send raises nothing and completed stays 1; false
            // selects a plain-text body, as the check on the second mail shows.
            await manager.SendAsync(new[] { "reader@163.com", "12345@qq.com" }, "plain", "text", false);

            Assert.Empty(errors);
            Assert.Equal(1, completed);
            // The Bcc mailbox gets the mail, but its own address does not appear in the message
            // text.
            var html = Assert.Single(server.Mailbox("23456@qq.com"));
            Assert.Contains("Content-Type: text/html", html);
            Assert.DoesNotContain("23456@qq.com", html);
            // The To and Cc mailboxes hold identical lists, both mails in the same order.
            Assert.Equal(server.Mailbox("reader@163.com"), server.Mailbox("12345@qq.com"));
            // Index 1 is the second, plain-text send.
            Assert.Contains("Content-Type: text/plain", server.Mailbox("reader@163.com")[1]);
        }

        [Theory, InlineData(true), InlineData(false)]
        public async Task Read_ReturnsTheHeadersOfEachMail_NewestFirst(bool is163)
        {
            using var server = Server();
            var (user, code) = is163 ? ("reader@163.com", "c2") : ("23456@qq.com", "c4");
            using EmailManagerBase manager = is163 ? new Local163(server, user, code) : new LocalQQ(server, user, code);
            var errors = Errors(manager);
            // The manager's own send is the oldest mail, sent from the user to itself.
            await manager.SendAsync(user, "first", "body", false);
            // A mail from another program, with display names (one holding a comma) and an encoded subject.
            using (var client = new SmtpClient("localhost", server.SmtpPort) { EnableSsl = true, Credentials = new NetworkCredential("sender@163.com", "c1") })
            using (var other = new MailMessage(new MailAddress("sender@163.com", "张 三"), new MailAddress(user, "Li, Si")) { Subject = "第二封", Body = "b" })
            {
                other.CC.Add(new MailAddress("12345@qq.com", "Wang"));
                await client.SendMailAsync(other);
            }
            // A mail put there by other means: no Received line, Date first with a zone comment, a
            // sender whose encoded name holds a comma, headers longer than one read and a subject in
            // two encoded words (GB2312, then UTF-8 with a lower-case q).
            server.Deliver(user, "Date: Mon, 14 Dec 2026 10:00:00 +0800 (CST)\r\nFrom: =?utf-8?B?546LLCDkupQ=?= <12345@qq.com>\r\nTo: " + user
                + "\r\nReferences:" + string.Concat(Enumerable.Range(0, 150).Select(i => $"\r\n <{i}.1765700000.reply@mail.163.com>"))
                + "\r\nSubject: =?gb2312?B?tdrI/Q==?=\r\n =?utf-8?q?=E5=B0=81?=\r\n\r\nb\r\n");

            // The 30-second limit turns a hang in the reader into a test failure.
            var result = await manager.GetMailMessageAsync().WaitAsync(TimeSpan.FromSeconds(30));

            Assert.True(result.IsSucceed, result.ErrorMessage);
            Assert.Empty(errors);
            var mails = result.PopMails.ToArray();
            // Ids come back newest first, so the seeded mail is 3 and the self-sent one is 1.
            Assert.Equal(new[] { "3", "2", "1" }, mails.Select(m => m.Id));
            // From and To hold only addresses, with display names dropped, a mail without Cc gives
            // an empty string, and the two encoded words join into one subject.
            Assert.Equal(("12345@qq.com", user, "", "第三封"), (mails[0].From, mails[0].To, mails[0].CC, mails[0].Subject));
            // The +0800 offset in Date is applied and the zone comment is ignored, so 10:00 local
            // becomes 02:00 UTC.
            Assert.Equal(new DateTime(2026, 12, 14, 2, 0, 0), mails[0].SendTime.ToUniversalTime());
            // A display name holding a comma does not split the address it belongs to.
            Assert.Equal(("sender@163.com", user, "12345@qq.com", "第二封"), (mails[1].From, mails[1].To, mails[1].CC, mails[1].Subject));
            Assert.Equal((user, user, "", "first"), (mails[2].From, mails[2].To, mails[2].CC, mails[2].Subject));
            // The self-sent mail has no fixed time, so it is only checked to be within five
            // minutes of now.
            Assert.InRange(mails[2].SendTime, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }

        [Theory, InlineData(true), InlineData(false)]
        public async Task Read_ManyMails_FoldedHeadersAndEncodedWords_ComeBackWhole(bool is163)
        {
            string[] to = ["first_reader_box@163.com", "second_reader_box@163.com", "31234567@qq.com", "41234567@qq.com"];
            // Every mailbox shares one code, and the four long addresses make a To line long
            // enough to be folded.
            using var server = new StubMailServer(to.ToDictionary(a => a, a => "c"), trust: true);
            var user = is163 ? to[0] : to[2];
            using EmailManagerBase manager = is163 ? new Local163(server, user, "c") : new LocalQQ(server, user, "c");
            var errors = Errors(manager);
            // Twenty-nine short mails plus the one below make 30 to read back.
            for (int i = 0; i < 29; i++) await manager.SendAsync(user, "m" + i, "b", false);
            var subject = "这是一封主题很长的中文邮件，用来检查折叠后的标题行是否完整";
            // This last mail goes to all four mailboxes with a long non-ASCII subject, which must
            // come back whole after encoding and folding.
            await manager.SendAsync(to, subject, "b", false);

            var result = await manager.GetMailMessageAsync();

            Assert.True(result.IsSucceed, result.ErrorMessage);
            Assert.Empty(errors);
            var mails = result.PopMails.ToArray();
            Assert.Equal(30, mails.Length);
            // Newest first: the last mail sent is index 0, its To is the addresses joined by
            // commas with no spaces, and m0 is index 29.
            Assert.Equal((subject, string.Join(",", to)), (mails[0].Subject, mails[0].To));
            Assert.Equal("m0", mails[29].Subject);
        }

        [Fact]
        public async Task Failures_ComeBackThroughOnException()
        {
            using var server = Server();
            using var wrongCode = new LocalQQ(server, "12345@qq.com", "wrong");
            var errors = Errors(wrongCode);
            // A wrong code makes the read fail and return an empty list and an error message, not
            // throw.
            var result = await wrongCode.GetMailMessageAsync();
            Assert.False(result.IsSucceed);
            Assert.Empty(result.PopMails);
            await wrongCode.SendAsync("23456@qq.com", "s", "b");
            // Two errors: first the failed read's, whose message matches the result's, then an
            // SmtpException from the send.
            Assert.Equal(2, errors.Count);
            Assert.Equal(result.ErrorMessage, errors[0].Message);
            Assert.IsType<SmtpException>(errors[1]);

            using var manager = new LocalQQ(server, "12345@qq.com", "c3");
            errors = Errors(manager);
            // An unknown recipient is reported as a single SmtpFailedRecipientException.
            await manager.SendAsync("99999@qq.com", "s", "b");
            Assert.IsType<SmtpFailedRecipientException>(Assert.Single(errors));
        }
    }
}
