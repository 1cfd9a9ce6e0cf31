/*
 * Holds one mailbox's credentials and runs sending and receiving through them, leaving the server
 * details and protocol work to derived classes. SetCredentials checks the address against
 * FROM_MAIL_REGEX and stores a NetworkCredential, which Name, GetMailMessageAsync and
 * SendAsync(MailInDto) assert is set. Sending wraps the arguments in a MailInDto whose sender is
 * the credential user name, then awaits InitMessageAsync, StartAsync and SendAsyncCore in that
 * order and passes their failures to OnException. Receiving awaits StartAsync and then
 * GetMailMessageAsyncCore.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Mails.Contracts
{
    /// <summary>
    /// 邮件管理器
    /// </summary>
    public abstract class EmailManagerBase : StarterBase<string>, IEmailManager
    {
        /// <summary>
        /// 当前凭证
        /// </summary>
        protected NetworkCredential _currentCredentials;

        /// <summary>
        /// 初始化<see cref="EmailManagerBase"/>的新实例
        /// </summary>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected EmailManagerBase(bool throwWhenExceptionOccurredEvent = false) : base(false, throwWhenExceptionOccurredEvent)
        {
        }

        /// <summary>
        /// 初始化<see cref="EmailManagerBase"/>的新实例
        /// </summary>
        /// <param name="userName">用户邮箱</param>
        /// <param name="authorizedCode">授权码</param>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected EmailManagerBase(string userName, string authorizedCode, bool throwWhenExceptionOccurredEvent = false)
            : base(false, throwWhenExceptionOccurredEvent)
        {
            // This runs inside the base constructor, before any derived constructor body, so a
            // FROM_MAIL_REGEX override must not rely on derived fields; a malformed address makes
            // construction throw.
            SetCredentials(userName, authorizedCode);
        }

        #region Receive

        /// <summary>
        /// 获取邮件正文
        /// </summary>
        /// <returns>请求邮件的返回结果</returns>
        public async Task<MailResponseResult> GetMailMessageAsync()
        {
            // The credentials are asserted before StartAsync, so without SetCredentials nothing is
            // started and the assertion reaches the caller.
            AppUtils.AssertArgumentNotNull(_currentCredentials, "请先执行SetCredentials");
            await StartAsync().ConfigureAwait(false);
            return await GetMailMessageAsyncCore();
        }
        /// <summary>
        /// 获取邮件
        /// </summary>
        protected abstract Task<MailResponseResult> GetMailMessageAsyncCore();


        #endregion

        #region Send

        /// <summary>
        /// 发送邮箱地址的正则表达式
        /// </summary>
        protected virtual string FROM_MAIL_REGEX => @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";

        /// <summary>
        /// 发送Email的服务器域名
        /// </summary>
        public abstract string SendServiceHost { get; }

        /// <summary>
        /// 发送Email的服务器端口
        /// </summary>
        public virtual int SendServicePort => 25;

        /// <summary>
        /// 收邮件的服务器域名
        /// </summary>
        public abstract string ReceiveServiceHost { get; }

        /// <summary>
        /// 收邮件的服务器端口
        /// </summary>
        public virtual int ReceiveServicePort => 995;

        /// <summary>
        /// 异步发送邮件
        /// </summary>
        /// <param name="to">邮件收件人</param>
        /// <param name="subject">邮件主题</param>
        /// <exception cref="FormatException">邮箱格式不正确</exception>
        public virtual Task SendAsync(string to, string subject, string body, bool isBodyHtml = true) => SendAsync(to.FillToArray(), subject, body, isBodyHtml);

        /// <summary>
        /// 异步发送邮件
        /// </summary>
        /// <param name="to">邮件收件人</param>
        /// <param name="subject">邮件主题</param>
        /// <exception cref="ArgumentNullException">有邮箱格式不正确</exception>
        public virtual Task SendAsync(IEnumerable<string> to, string subject, string body, bool isBodyHtml = true)
        {
            // Only one body slot is filled: isBodyHtml true with "<b>hi</b>" gives text "" and
            // HTML "<b>hi</b>"; false with "hi" gives text "hi" and HTML "".
            var bd = isBodyHtml ? string.Empty : body;
            var htmlBd = isBodyHtml ? body : string.Empty;
            // The sender list is only the credential user name, so SetCredentials must have run
            // before this call.
            return SendAsync(new MailInDto(_currentCredentials.UserName.FillToArray(), to, subject, bd, htmlBd));
        }

        /// <summary>
        /// 异步发送邮件
        /// </summary>
        /// <param name="mail">邮件</param>
        /// <exception cref="ArgumentNullException">邮箱格式不正确</exception>
        /// <exception cref="AssertionException">SetCredentials执行前无法使用该方法</exception>
        public async Task SendAsync(MailInDto mail)
        {
            // Both checks sit outside the try, so a disposed manager or missing credentials throw
            // straight to the caller instead of going to OnException.
            CheckDispose();
            AppUtils.AssertArgumentNotNull(_currentCredentials, "请先执行SetCredentials");

            try
            {
                AppUtils.AssertNotNull(mail, nameof(MailInDto));
                // The message is built before StartAsync, so a bad MailInDto fails before anything
                // is started; all three steps share the one handler below, which reports under
                // Name.
                await InitMessageAsync(mail).ConfigureAwait(false);
                await StartAsync().ConfigureAwait(false);
                await SendAsyncCore().ConfigureAwait(false);
            }
            catch (Exception ex) { OnException(Name, ex); }
        }

        /// <summary>
        /// 初始化待发送的邮件消息
        /// </summary>
        /// <exception cref="AssertionException"></exception>
        protected abstract Task InitMessageAsync(MailInDto mail);

        /// <summary>
        /// 异步操作的实现
        /// </summary>
        /// <remarks><see cref="SendAsync(MailInDto)"/>和派生类已实现了异常监控和终止</remarks>
        protected abstract Task SendAsyncCore();

        /// <summary>
        /// 设置邮箱凭证
        /// </summary>
        /// <param name="userName">邮箱地址</param>
        /// <param name="authorizedCode">授权码</param>
        /// <exception cref="ArgumentNullException">邮箱或授权码为空将引发异常</exception>
        /// <exception cref="ArgumentException">邮箱格式不正确</exception>
        /// <exception cref="ObjectDisposedException">已释放资源</exception>
        public void SetCredentials(string userName, string authorizedCode)
        {
            CheckDispose();
            AppUtils.AssertDataValidation(Regex.IsMatch(AppUtils.AssertNotNull(userName, nameof(userName)), FROM_MAIL_REGEX), userName + "不符合要求");
            AppUtils.AssertNotNull(authorizedCode, nameof(authorizedCode));
            // A later call replaces the stored credential; the next send takes its sender and the
            // next receive its login from this value.
            _currentCredentials = new System.Net.NetworkCredential(userName, authorizedCode);
        }

        /// <summary>
        /// 邮箱名
        /// </summary>
        public override string Name => AppUtils.AssertArgumentNotNull(_currentCredentials, "请先执行SetCredentials").UserName;


        #region CompleteEvent Event

        /// <summary>
        /// 该电子邮件已发送完毕或被取消时发生。
        /// </summary>
        /// <remarks>第二个参数为服务相关</remarks>
        public virtual event Action<object, AsyncCompletedEventArgs> SendCompletedEventHandler;

        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void DisposeCore()
        {
            // After this, Name and GetMailMessageAsync fail their credential assertion; the base
            // cleanup runs last, after these fields are dropped.
            _currentCredentials = null;
            SendCompletedEventHandler = null;
            base.DisposeCore();
        }
        #endregion
    }
}
