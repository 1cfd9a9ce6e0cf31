/*
 * Describes a mail listed from the server: the POP3 message number, the send time and the
 * MailBaseDto content, plus a selection flag for a user interface. Changes to that flag are
 * announced through one static event shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Mails
{
    /// <summary>
    /// 服务器上收到的邮件
    /// </summary>
    [DebuggerDisplay("Id = {Id}, From = {From}, Subject = {Subject}, SendTime = {SendTime.ToString(\"yyyy-MM-dd HH:mm:ss\")}")]
    public class MailOutDto : MailBaseDto
    {
        #region Ctor

        /// <summary>
        /// POP3给定的邮件编号
        /// </summary>
        /// <param name="id">POP3给定的邮件编号</param>
        /// <param name="froms">发件人</param>
        /// <param name="tos">收件人</param>
        /// <param name="sendTime">收件时间</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="textBody">文本邮件</param>
        /// <param name="htmlBody">Html邮件</param>
        public MailOutDto(string id, IEnumerable<string> froms, IEnumerable<string> tos, DateTime sendTime, string subject, string textBody, string htmlBody)
            : base(froms, tos, subject, textBody, htmlBody)
        {
            // A null id throws; any DateTime is kept as is, including default when the Date header
            // was missing.
            Id = AppUtils.AssertNotNull(id, nameof(id));
            SendTime = sendTime;
        }

        #endregion Ctor

        /// <summary>
        /// POP3给定的邮件编号
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// 邮件发送时间
        /// </summary>
        public DateTime SendTime { get; }

        /// <summary>
        /// The event is static, so a handler hears every instance's changes and gets only the new
        /// value, not which mail changed; it fires only when SetProperty returns true.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// 该对象IsSelected属性已更改时发生
        /// </summary>
        public static event Action<bool> SelectStatusChanged;

        /// <summary>
        /// 指示用户邮箱选中状态
        /// </summary>
        public bool IsSelected { get => _isSelected; set { if (SetProperty(ref _isSelected, value)) SelectStatusChanged?.Invoke(value); } }

        /// <summary>
        /// 返回描述此邮件的字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Id and the formatted send time come before the base description.
            sb.AppendLine($"{nameof(Id)}：{Id}");
            sb.AppendLine($"{nameof(SendTime)}：{SendTime.FormatTime()}");
            sb.Append(base.ToString());
            return sb.ToString();
        }
    }
}
