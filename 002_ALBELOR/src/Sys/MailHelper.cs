/*
 * Builds a configured SmtpClient from a "host" or "host:port" string and optional credentials. It
 * sets SSL as requested and returns the client without sending anything.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Security;

namespace ALBELOR.Sys
{
    public class MailHelper
    {
        public static SmtpClient CreateSmtpClient(
            string smtpServer, string smtpUsername=null, string smtpPassword=null, bool smtpEnableSsl=false)
        {
            if (string.IsNullOrEmpty(smtpServer))
            {
                throw new ArgumentNullException("missing smtp server argument");
            }
            // "mail.example:587" splits into host and port 587. A non-numeric port such as
            // "mail.example:x" falls back to 25. Any parts after the second are ignored.
            string[] sserv = smtpServer.Split(':');
            SmtpClient smtpClient;
            if (sserv.Length == 1) {
                // With no colon, the client is created from the host alone and keeps its default
                // port.
                smtpClient = new SmtpClient(smtpServer);
            }
            else {
                smtpClient = new SmtpClient(sserv[0], int.TryParse(sserv[1], out var port) ? port : 25);
            }
            // Credentials are attached only when both user name and password are non-empty.
            // Otherwise the client's default credential setting is left unchanged.
            if (!string.IsNullOrEmpty(smtpUsername) && !string.IsNullOrEmpty(smtpPassword))
            {
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);
            }
            smtpClient.EnableSsl = smtpEnableSsl;
            return smtpClient;
        }
    }
}
