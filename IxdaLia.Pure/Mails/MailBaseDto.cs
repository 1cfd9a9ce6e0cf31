/*
 * Holds one mail message: sender, recipient, CC and BCC addresses, subject, text and HTML bodies,
 * attachments and alternate views. The constructor checks that senders and recipients are
 * non-empty and that at least one body is non-blank, then feeds each address string through the
 * same TryAdd methods that callers use later. Each TryAdd method splits its input on commas,
 * checks every piece against one e-mail pattern, and appends it to a private list. Callers only
 * see that list as an IEnumerable or as a comma-joined string. DisposeCore disposes the
 * attachments and views, then empties the address lists.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace IxdaLia.Pure.Mails
{
    public abstract class MailBaseDto : NotifyBase
    {
        #region 构造函数
        /// <summary>  
        /// 邮件发送对象构造
        /// </summary>  
        /// <param name="froms">发件人</param>  
        /// <param name="tos">收件人</param>  
        /// <param name="subject">邮件标题</param>  
        /// <param name="textBody">文本内容</param> 
        /// <param name="htmlBody">HTML内容</param> 
        protected MailBaseDto(IEnumerable<string> froms, IEnumerable<string> tos, string subject, string textBody, string htmlBody) : base(false)
        {
            froms.AssertNotEmpty(nameof(froms));
            foreach (var from in froms)
            {
                TryAddToFroms(from);
            }
            tos.AssertNotEmpty(nameof(tos));
            foreach (var to in tos)
            {
                TryAddToTos(to);
            }
            // Only the subject goes through AssertNotNull, and the property takes whatever that
            // call returns.
            this.Subject = subject.AssertNotNull(nameof(subject));
            (!textBody.IsNullOrBlank() || !htmlBody.IsNullOrBlank()).AssertDataValidation("body不允许为空");
            // The check above needs at least one non-blank body. Nulls become empty strings only
            // after that check, so IsHtmlBody, Body and ToString never read a null body.
            this.TextBody = textBody ?? string.Empty;
            this.HtmlBody = htmlBody ?? string.Empty;


        }
        #endregion

        #region 属性

        #region froms
        /// <summary>
        /// 发件人
        /// </summary>
        public IEnumerable<string> Froms
        {
            get { return _froms; }
        }

        /// <summary>
        /// Exposed only through Froms as an IEnumerable, so adds made through this class's members
        /// go through TryAddToFroms and its pattern check.
        /// </summary>
        private IList<string> _froms = new List<string>();
        /// <summary>
        /// 发送方
        /// </summary>
        public string From
        {
            get { return StringExtensions.Join(",", Froms); }
        }

        /// <summary>
        /// 添加发件人
        /// </summary>
        /// <param name="from"></param>
        public bool TryAddToFroms(string from)
        {
            // The whole value is trimmed of whitespace before the split on commas. A trailing
            // comma therefore yields an empty piece, which does not match the address pattern.
            var addFrom = from.TrimAllWhiteSpace().Split(new char[] { ',' });
            bool res = true;
            foreach (var item in addFrom)
            {
                //判断格式
                Regex.IsMatch(item, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$").AssertDataValidation($"发送方{item}不是邮箱");
                // The add runs only after the pattern check. When the add call returns false for a
                // piece, the result becomes false but the loop goes on with the remaining pieces.
                // Pieces ahead of a failing one are already in the list by then.
                if (!_froms.AddIfItemNotWhileOrNotExists(item))
                { res = false; continue; }
            }
            return res;
        }



        #endregion

        #region Tos
        /// <summary>
        /// 收件人
        /// </summary>
        public IEnumerable<string> Tos
        {
            get { return _tos; }
        }
        private IList<string> _tos = new List<string>();
        public string To
        {
            get { return StringExtensions.Join(",", Tos); }
        }

        /// <summary>
        /// Same splitting, pattern and result rules as TryAddToFroms, applied to the recipient
        /// list. Only the validation message differs.
        /// </summary>
        public bool TryAddToTos(string to)
        {
            var addTo = to.TrimAllWhiteSpace().Split(new char[] { ',' });
            bool res = true;
            foreach (var item in addTo)
            {
                //判断格式
                Regex.IsMatch(item, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$").AssertDataValidation($"收信方{item}不是邮箱");
                if (!_tos.AddIfItemNotWhileOrNotExists(item))
                { res = false; continue; }
            }
            return res;
        }
        #endregion

        #region CCs
        /// <summary>
        /// 抄送
        /// </summary>
        public IEnumerable<string> CCs
        {
            get { return _ccs; }
        }
        private IList<string> _ccs = new List<string>();
        public string CC
        {
            get { return StringExtensions.Join(",", CCs); }
        }

        /// <summary>
        /// 添加抄送
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public bool TryAddCC(string cc)
        {
            // Of the four TryAdd methods, only this one asserts its argument before trimming; the
            // others pass the raw value straight to TrimAllWhiteSpace.
            cc.AssertNotNull(nameof(cc));
            var addCc = cc.TrimAllWhiteSpace().Split(new char[] { ',' });
            bool res = true;
            foreach (var item in addCc)
            {
                //判断格式
                Regex.IsMatch(item, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$").AssertDataValidation($"抄送{item}不是邮箱");
                if (!_ccs.AddIfItemNotWhileOrNotExists(item))
                { res = false; continue; }
            }
            return res;


        }
        #endregion

        #region BCCs
        /// <summary>
        /// 密送
        /// </summary>
        public IEnumerable<string> BCCs
        {
            get { return _bccs; }
        }
        private IList<string> _bccs = new List<string>();
        public string BCC
        {
            get { return StringExtensions.Join(",", BCCs); }
        }

        /// <summary>
        /// 添加密送
        /// </summary>
        /// <param name="bcc"></param>
        /// <returns></returns>
        public bool TryAddBCC(string bcc)
        {
            // Same splitting, pattern and result rules as TryAddToFroms, applied to the BCC list.
            var addBCC = bcc.TrimAllWhiteSpace().Split(new char[] { ',' });
            bool res = true;
            foreach (var item in addBCC)
            {
                //判断格式
                Regex.IsMatch(item, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$").AssertDataValidation($"加密抄送{item}不是邮箱");
                if (!_bccs.AddIfItemNotWhileOrNotExists(item))
                { res = false; continue; }
            }
            return res;


        }
        #endregion

        #region 主题、附件、主体

        /// <summary>
        /// 附件
        /// </summary>
        public IList<Attachment> Attachments { get; } = new List<Attachment>();

        /// <summary>
        /// 邮件正文的替代视图
        /// </summary>
        public IList<AlternateView> AlternateViews { get; } = new List<AlternateView>();

        /// <summary>
        /// 主题
        /// </summary>
        public string Subject { get; }

        /// <summary>
        /// 文本类型的内容
        /// </summary>
        public string TextBody { get; }

        /// <summary>
        /// HTML类型的内容
        /// </summary>
        /// <remarks>正文为<c>HTML格式</c></remarks>
        public string HtmlBody { get; }
        #endregion

        #region 扩展内容
        /// <summary>
        /// 邮件内容是否为<c>HTML格式</c>
        /// </summary>
        public bool IsHtmlBody => !HtmlBody.IsNullOrBlank();
        /// <summary>
        /// 输出的邮件内容
        /// </summary>
        public string Body => IsHtmlBody ? HtmlBody : TextBody;
        #endregion

        #endregion


        #region 重写

        /// <summary>
        ///  输出邮件的各项信息，每项一行
        /// </summary>
        /// <returns>字符串</returns>
        public override string ToString()
        {
            // Writes one line per field. Addresses are wrapped in 【】, attachments are listed by
            // Name and alternate views by ContentType. Both bodies are printed in full, along with
            // the IsHtmlBody flag that decides which one Body returns.
            var mail = new StringBuilder();
            mail.AppendLine("Froms：" + StringExtensions.Join(",", Froms.Select(s => "【" + s + "】")));
            mail.AppendLine("Tos：" + StringExtensions.Join(",", Tos.Select(s => "【" + s + "】")));
            mail.AppendLine("Subject：" + Subject);
            mail.AppendLine($"{nameof(IsHtmlBody)}：{IsHtmlBody}");
            mail.AppendLine("TextBody：" + TextBody);
            mail.AppendLine("HtmlBody：" + HtmlBody);
            mail.AppendLine("CCs：" + StringExtensions.Join(",", CCs.Select(s => "【" + s + "】")));
            mail.AppendLine("BCCs：" + StringExtensions.Join(",", BCCs.Select(s => "【" + s + "】")));
            mail.AppendLine("Attachments：" + StringExtensions.Join(",", Attachments.Select(a => "【" + a.Name + "】")));
            mail.AppendLine("AlternateViews：" + StringExtensions.Join(",", AlternateViews.Select(a => $"【{a.ContentType}】")));
            return mail.ToString();

        }

        /// <summary>
        /// Attachments and alternate views are disposed here, which releases their content streams,
        /// so a disposed message cannot be sent afterwards. The address lists are emptied before
        /// base.DisposeCore runs.
        /// </summary>
        protected override void DisposeCore()
        {
            foreach (var item in Attachments)
            {
                item.Dispose();
            }
            foreach (var item in AlternateViews)
            {
                item.Dispose();
            }
            _froms.Clear();
            _tos.Clear();
            _ccs.Clear();
            _bccs.Clear();
            base.DisposeCore();
        }
        #endregion


    }
}
