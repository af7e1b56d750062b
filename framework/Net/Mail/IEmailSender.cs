namespace BribeVik.Framework.Net.Mail;

/// <summary>
/// 邮件发送
/// </summary>
public interface IEmailSender
{
    /// <summary>发送邮件</summary>
    /// <param name="to">收件人（多个以逗号分隔）</param>
    /// <param name="subject">主题</param>
    /// <param name="body">正文</param>
    /// <param name="isBodyHtml">正文是否为 HTML</param>
    void Send(string to, string subject, string body, bool isBodyHtml);
}
