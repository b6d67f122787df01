/*
 * Sends one HTML email over SMTP on port 25, using the configured from address, server, login and
 * password, and reports the outcome as a SendEmailResult. Only two failure kinds are turned into
 * statuses; any other exception, such as a null or empty recipient or an SmtpException from the
 * server, propagates to the caller.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Configuration;

namespace SelfEvaluation.Helpers
{
    public static class EmailHelper
    {
        public static SendEmailResult SendEmail(string toEmail, string subject, string body)
        {
            SendEmailResult result = new SendEmailResult();
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    // Adding a malformed recipient address throws FormatException here, before
                    // anything is sent.
                    message.To.Add(toEmail);
                    MailAddress from = new MailAddress(SystemSettings.Current.EmailFromAddress);
                    message.From = from;
                    message.Subject = subject;
                    message.Body = body;
                    message.IsBodyHtml = true;
                    SmtpClient client = new SmtpClient(SystemSettings.Current.SmtpServer, 25);
                    NetworkCredential cred = new NetworkCredential(SystemSettings.Current.SmtpLogin, SystemSettings.Current.SmtpPassword);
                    client.Credentials = cred;
                    client.Send(message);
                }
                result.Status = SendEmailStatus.Success;
            }
            catch (FormatException)
            {
                // Reached when the recipient or the configured from address is not a valid address
                // format.
                result.Status = SendEmailStatus.Malformed;
            }
            catch (SmtpFailedRecipientException)
            {
                // Reached when the server refuses the recipient during Send.
                result.Status = SendEmailStatus.Invalid;
            }
            return result;
        }
    }
}
