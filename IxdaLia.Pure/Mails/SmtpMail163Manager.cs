using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Mails.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;

namespace IxdaLia.Pure.Mails
{
    /// <summary>
    /// 服务器是163的<see cref="IEmailManager"/>
    /// </summary>
    public class SmtpMail163Manager : SmtpMailManagerBase
    {
        /// <summary>
        /// 初始化<see cref="SmtpMail163Manager"/>的新实例
        /// </summary>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        public SmtpMail163Manager(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
        }

        /// <summary>
        /// 初始化<see cref="SmtpMail163Manager"/>的新实例
        /// </summary>
        /// <param name="userName">用户邮箱</param>
        /// <param name="authorizedCode">授权码</param>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        public SmtpMail163Manager(string userName, string authorizedCode, bool throwWhenExceptionOccurredEvent = false) : base(
            userName, authorizedCode, throwWhenExceptionOccurredEvent)
        {
        }

        /// <summary>
        /// 发送Email的服务器域名
        /// </summary>
        public override string SendServiceHost => "smtp.163.com";

        /// <summary>
        /// 收邮件的服务器域名
        /// </summary>
        public override string ReceiveServiceHost => "pop.163.com";

        /// <summary>
        /// 发件人邮箱格式
        /// </summary>
        protected override string FROM_MAIL_REGEX => @"^[a-zA-Z_0-9]{4,20}@163.com$";

        /// <summary>
        /// 获取传入邮件
        /// </summary>
        protected override List<string> GetMails(SslStream sslStream)
        {
            // LIST is sent twice and only the second reply is parsed; the first reply is thrown
            // away.
            var retStr = SendPopAndRead(sslStream, "list", isNewLine: true);
            retStr = SendPopAndRead(sslStream, "list", isNewLine: true);
            // Each line loses its "+OK " prefix, so the status line also becomes plain text before
            // it is dropped.
            var lst = retStr.Split(AppStatics.NewLineChars.FillToArray(), StringSplitOptions.RemoveEmptyEntries).Select(v => v.Replace("+OK ", string.Empty)).ToList();
            // Fewer than three lines means only the status line and the closing dot, so there are
            // no messages.
            if (lst.Count < 3) throw new Exception("未获取到邮件");
            // Drops the status line; the last line dropped next is the closing dot, leaving only
            // "number size" entries.
            lst.RemoveAt(0);
            lst.RemoveAt(lst.Count - 1);
            return lst;
        }

        /// <summary>
        /// 获取邮件内容
        /// </summary>
        protected override string GetContent(SslStream sslStream, string text, int byteLen = 1024, bool isNewLine = true)
        {
            // The command is resent only while the reply is not a "+OK" one; SendPopAndRead reads
            // each reply whole and throws on "-ERR", so a mail without a Received line ends it too.
            var str = string.Empty;
            do str = SendPopAndRead(sslStream, text, byteLen, isNewLine); while (!str.StartsWith("+OK"));
            return str;
        }
    }
}
