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
    /// 服务器是QQ的<see cref="IEmailManager"/>
    /// </summary>
    public class SmtpMailQQManager : SmtpMailManagerBase
    {
        /// <summary>
        /// 初始化<see cref="SmtpMailQQManager"/>的新实例
        /// </summary>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        public SmtpMailQQManager(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
        }

        /// <summary>
        /// 初始化<see cref="SmtpMailQQManager"/>的新实例
        /// </summary>
        /// <param name="userName">用户邮箱</param>
        /// <param name="authorizedCode">授权码</param>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        public SmtpMailQQManager(string userName, string authorizedCode, bool throwWhenExceptionOccurredEvent = false) : base(
            userName, authorizedCode, throwWhenExceptionOccurredEvent)
        {
        }

        /// <summary>
        /// 发送Email的服务器域名
        /// </summary>
        public override string SendServiceHost => "smtp.qq.com";

        /// <summary>
        /// 发件人邮箱格式
        /// </summary>
        protected override string FROM_MAIL_REGEX => @"^[1-9][0-9]{4,10}@qq.com$";

        /// <summary>
        /// 收邮件的服务器域名
        /// </summary>
        public override string ReceiveServiceHost => "pop.qq.com";

        /// <summary>
        /// 获取传入邮件
        /// </summary>
        protected override List<string> GetMails(SslStream sslStream)
        {
            // One LIST is sent, and SendPopAndRead reads its multi-line reply up to the closing
            // dot line and throws on "-ERR".
            var retStr = SendPopAndRead(sslStream, "list", isNewLine: true);
            var lst = retStr.Split(AppStatics.NewLineChars.FillToArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            // Besides its entries, the reply holds the status line and the closing dot, so fewer
            // than three pieces means no entry; a reply of status, two entries and the dot gives
            // four pieces and leaves two.
            if (lst.Count < 3) throw new Exception("未获取到邮件");
            // The pieces that remain keep the "id size" form, which the caller splits on a space,
            // taking the id for TOP.
            lst.RemoveAt(0);
            lst.RemoveAt(lst.Count - 1);
            return lst;
        }
    }
}
