/*
 * Builds and sends a notification mail for one split result. The command's IsErrorDocument flag
 * decides whether the error or the success settings are used. Subject and body templates pass
 * through ExpandPlaceholders, which fills in values from the queue entry and the command. The mail
 * goes out through SmtpClient with the configured server, port and user, using a password
 * decrypted by CryptoHelper.SafeDecrypt, and it carries the file at FullOutputPath as an
 * attachment. Failures during sending are logged and returned as false.
 */
using BarcodeOCR.Contracts.Models;
using NLog;
using System;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;

namespace BarcodeSplitting
{
    static class ResultMailer
    {
        /// <summary>
        /// The Replace calls are chained and case-sensitive, and %PageNumbers% becomes the page
        /// count, not the page list. Example: "Doc %Barcode%, %PageNumbers% pages" with BarcodeText
        /// "A7" and pages {1,2,3} gives "Doc A7, 3 pages". Because the replacements run in
        /// sequence, a later token that appears inside an earlier inserted value is replaced too.
        /// </summary>
        internal static string ExpandPlaceholders(QueueData queueData, SplitCommandTableModel splitCommand, string text)
        {
            return text
                .Replace("%Barcode%", splitCommand.BarcodeText)
                .Replace("%BarcodeReader%", queueData.FilePath)
                .Replace("%OCRReader%", splitCommand.FullOutputPath)
                .Replace("%PageNumbers%", splitCommand.PageNumbers.Count().ToString());
        }
        internal static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        internal static bool SendResultMail(BarcodeOCR.Contracts.Models.QueueData queueData, BarcodeOCR.Contracts.Models.SplitCommandTableModel splitCommand)
        {
            MailMessage message;
            if (splitCommand.IsErrorDocument)
            {
                Logger.Info("Sending mail for error");
                Logger.Debug("  Example: %Barcode%, %OCRReader%, ...");
                string[] errorReceivers;
                // A comma-separated receiver setting gives several addresses. The first one goes
                // to the MailMessage constructor, and the rest are added in the loop, passed
                // exactly as split without trimming.
                if (queueData.ConfigData.SendMailErrorReceiver.Contains(","))
                {
                    errorReceivers = queueData.ConfigData.SendMailErrorReceiver.Split(',');
                }
                else
                    errorReceivers = new string[] { queueData.ConfigData.SendMailErrorReceiver };
                // The message is built before the try, so an empty or invalid sender or first
                // receiver throws out of this method instead of returning false.
                message = new MailMessage(queueData.ConfigData.SendMailErrorSender, errorReceivers[0]);
                for (int index = 1; index < errorReceivers.Length; index++)
                {
                    message.To.Add(new MailAddress(errorReceivers[index]));
                }
                message.Subject = ResultMailer.ExpandPlaceholders(queueData, splitCommand, queueData.ConfigData.SendMailErrorSubject);
                message.Body = ResultMailer.ExpandPlaceholders(queueData, splitCommand, queueData.ConfigData.SendMailErrorMessage);
                message.IsBodyHtml = (queueData.ConfigData.SendMailErrorUseHTML);
                Logger.Debug("  Mailbody set");
            }
            else
            {
                Logger.Info("Sending mail for success");
                Logger.Debug("  Example: %Barcode%, %OCRReader%, ...");
                string[] successReceivers;
                // Receivers are handled the same way as in the error branch, but from the success
                // settings.
                if (queueData.ConfigData.SendMailSuccessReceiver.Contains(","))
                {
                    successReceivers = queueData.ConfigData.SendMailSuccessReceiver.Split(',');
                }
                else
                    successReceivers = new string[] { queueData.ConfigData.SendMailSuccessReceiver };
                message = new MailMessage(queueData.ConfigData.SendMailSuccessSender, successReceivers[0]);
                for (int index = 1; index < successReceivers.Length; index++)
                {
                    message.To.Add(new MailAddress(successReceivers[index]));
                }
                message.Subject = ResultMailer.ExpandPlaceholders(queueData, splitCommand, queueData.ConfigData.SendMailSuccessSubject);
                message.Body = ResultMailer.ExpandPlaceholders(queueData, splitCommand, queueData.ConfigData.SendMailSuccessMessage);
                message.IsBodyHtml = (queueData.ConfigData.SendMailSuccessUseHTML);
                Logger.Debug("  Mailbody set");
            }
            try
            {
                SmtpClient client = new SmtpClient(queueData.ConfigData.SendMailServer, queueData.ConfigData.SendMailPort);
                // The stored password is decrypted only here, just before it is handed to the
                // credential.
                client.Credentials = new NetworkCredential(queueData.ConfigData.SendMailUser, CryptoHelper.SafeDecrypt(queueData.ConfigData.SendMailPassEncrypted));
                client.EnableSsl = (queueData.ConfigData.SendMailUseSSL);
                if (queueData.ConfigData.SendMailIgnoreCertificateErrors)
                {
                    // ServicePointManager's callback is process-wide and stays assigned after this
                    // method returns. It accepts any certificate when the sender is this client
                    // object, and otherwise only certificates without policy errors.
                    ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        if (object.ReferenceEquals(sender, client))
                            return true;
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
                }
                // The attachment opens the output file when it is created, so a missing
                // FullOutputPath ends in the catch and returns false.
                Attachment attachment = new Attachment(splitCommand.FullOutputPath);
                message.Attachments.Add(attachment);
                client.Send(message);
                client.Dispose();
                attachment.Dispose();
                Logger.Info("Mail was send successful");
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller just sees false.
                Logger.Error("Error sending mail:  " + ex.Message);
                return false;
            }
        }
    }
}
