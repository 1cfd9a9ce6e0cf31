/*
 * Carries a receive attempt's outcome: a success flag fixed at construction, the received mails in
 * a list that starts empty and is never replaced, and an error text set after construction on
 * failure.
 */
using IxdaLia.Pure.Extensions;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxdaLia.Pure.Mails
{
    /// <summary>
    /// 请求邮件的返回结果
    /// </summary>
    [DebuggerDisplay(nameof(IsSucceed) + " = {" + nameof(IsSucceed) + "}, Count = {" + nameof(PopMails) + ".Count}, " + nameof(ErrorMessage) + " = {" + nameof(ErrorMessage) + "}")]
    public class MailResponseResult
    {
        /// <summary>
        /// 接收到的Pop结果集
        /// </summary>
        public ICollection<MailOutDto> PopMails { get; } = new List<MailOutDto>();

        /// <summary>
        /// 请求邮件的返回结果
        /// </summary>
        /// <param name="isSucceed">请求邮件是否成功</param>
        public MailResponseResult(bool isSucceed)
        {
            // Failure results keep PopMails empty; the receive path shown sets ErrorMessage to the
            // exception's message.
            IsSucceed = isSucceed;
        }

        /// <summary>
        /// 请求邮件是否成功
        /// </summary>
        /// <remarks>若失败，请查看<see cref="ErrorMessage"/></remarks>
        public bool IsSucceed { get; }

        /// <summary>
        /// 请求失败时报错信息
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
