/*
 * Describes a mail to be sent: MailBaseDto holds the addresses, subject and bodies, and this class
 * adds the encoding for the body, which defaults to UTF-8 and cannot be set to null.
 */
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using System.Collections.Generic;
using System.Text;

namespace IxdaLia.Pure.Mails
{
    /// <summary>
    /// 准备发送的邮件
    /// </summary>
    public class MailInDto : MailBaseDto
    {
        #region Ctor

        /// <summary>
        /// 初始化<see cref="MailInDto"/>的新实例
        /// </summary>
        /// <param name="froms">发件人(第一个参数为主导发件人,后续参数为此邮件的共同发送人，它将在发件人汇总展示)</param>
        /// <param name="tos">收信人(第一个参数为此信件此信件的第一收件人，其它人可自由回复。若富余参数超过一个，回复任何其余、后续邮件者都将公告此信件的其它所有收件人)</param>
        /// <param name="subject">主题</param>
        /// <param name="textBody">文本内容</param>
        /// <param name="htmlBody">Html内容</param>
        public MailInDto(IEnumerable<string> froms, IEnumerable<string> tos, string subject, string textBody, string htmlBody)
            : base(froms, tos, subject, textBody, htmlBody)
        {
        }

        #endregion Ctor

        /// <summary>
        /// Starting as UTF-8 means a mail built without setting Encoding still has one, and the
        /// setter's assertion keeps it non-null.
        /// </summary>
        private Encoding _encoding = Encoding.UTF8;

        /// <summary>
        /// 获取或设置Body内容的编码方式
        /// </summary>
        public Encoding Encoding { get => _encoding; set => _encoding = AppUtils.AssertNotNull(value, nameof(Encoding)); }

        /// <summary>
        /// 返回描述此邮件的字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // The encoding line comes first, e.g. "Encoding：utf-8" for the default, then the base
            // description.
            sb.AppendLine($"{nameof(Encoding)}：{Encoding.BodyName}");
            sb.Append(base.ToString());
            return sb.ToString();
        }
    }
}
