using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Mails.Contracts
{
    /// <summary>
    /// 邮件管理器
    /// </summary>
    /// <remarks>发送与收取前须先执行SetCredentials；发送、收取中的异常通过ExceptionOccurredEventHandler通知</remarks>
    public interface IEmailManager : IDisposable
    {
        /// <summary>
        /// 发生异常时触发，参数为异常来源(邮箱名)与异常
        /// </summary>
        event Action<string, Exception>? ExceptionOccurredEventHandler;

        /// <summary>
        /// 该电子邮件已发送完毕或被取消时发生。
        /// </summary>
        event Action<object, AsyncCompletedEventArgs> SendCompletedEventHandler;

        /// <summary>
        /// 邮箱名
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 发送Email的服务器域名
        /// </summary>
        string SendServiceHost { get; }

        /// <summary>
        /// 发送Email的服务器端口
        /// </summary>
        int SendServicePort { get; }

        /// <summary>
        /// 收邮件的服务器域名
        /// </summary>
        string ReceiveServiceHost { get; }

        /// <summary>
        /// 收邮件的服务器端口
        /// </summary>
        int ReceiveServicePort { get; }

        /// <summary>
        /// 设置邮箱凭证
        /// </summary>
        /// <param name="userName">邮箱地址</param>
        /// <param name="authorizedCode">授权码</param>
        void SetCredentials(string userName, string authorizedCode);

        /// <summary>
        /// 异步发送邮件给一个收件人
        /// </summary>
        Task SendAsync(string to, string subject, string body, bool isBodyHtml = true);

        /// <summary>
        /// 异步发送邮件给多个收件人
        /// </summary>
        Task SendAsync(IEnumerable<string> to, string subject, string body, bool isBodyHtml = true);

        /// <summary>
        /// 异步发送邮件
        /// </summary>
        Task SendAsync(MailInDto mail);

        /// <summary>
        /// 获取收件箱中邮件的头信息
        /// </summary>
        Task<MailResponseResult> GetMailMessageAsync();
    }
}
