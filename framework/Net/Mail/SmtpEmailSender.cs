/*
 * Sends one message per call over SMTP. Sender, host and port are read from configuration at send
 * time, and subject and body are encoded as UTF-8.
 */
using System.Net.Mail;
using System.Text;
using BribeVik.Framework.Config;

namespace BribeVik.Framework.Net.Mail;

/// <summary>
/// 经 SMTP（Mail:Host、Mail:Port）以 Mail:From 发件
/// </summary>
public class SmtpEmailSender : IEmailSender
{
    public void Send(string to, string subject, string body, bool isBodyHtml)
    {
        using var message = new MailMessage(EAppSetting.Mail_From, to, subject, body)
        {
            IsBodyHtml = isBodyHtml,
            SubjectEncoding = Encoding.UTF8,
            BodyEncoding = Encoding.UTF8,
        };
        // A new client per send; message and client are both disposed when the method returns.
        using var client = new SmtpClient(EAppSetting.Mail_Host, EAppSetting.Mail_Port);
        client.Send(message);
    }
}
