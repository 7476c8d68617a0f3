/*
 * Sends one plain message over SMTP using the host, port, credentials and SSL flag held by
 * SmtpConfig, and can attach a file given by its path.
 */
using System;
using System.Net;
using System.Net.Mail;
using DraroVio;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

namespace IxlaVo.Classes
{
    public class SendEmail
    {
        /// <summary>
        /// Any failure is logged through SystemLog.Write and not rethrown, so callers get no signal
        /// that sending failed.
        /// </summary>
        public void SendingEmail(string subject, string body, string recipients, string anexo = null)
        {
            try
            {
                MailMessage mail = new MailMessage();

                SmtpClient smtpServer = new SmtpClient(SmtpConfig.Host, SmtpConfig.Porta);

                smtpServer.Credentials = new NetworkCredential(SmtpConfig.Usuario, SmtpConfig.Senha);
                smtpServer.EnableSsl = SmtpConfig.Ssl;

                mail.From = new MailAddress("noreply@mailer.example");
                // MailAddressCollection.Add accepts several addresses separated by commas.
                mail.To.Add(recipients);
                mail.Subject = subject;
                mail.Body = body;
                if (!string.IsNullOrEmpty(anexo))
                    mail.Attachments.Add(new Attachment(anexo));

                smtpServer.Send(mail);

            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
            }
        }
      


    }
}
