using System.Net.Mail;
using System.Windows;
using Torrora.Common.Utilities;

namespace CalneVio.DiagnosticsReport.Model
{
    public static class SMTPMailer
    {
        /// <summary>
        /// Sends the report with the archive attached. "desktop", or a sender with no address,
        /// saves a .eml file to the desktop instead.
        /// </summary>
        public static bool SendReport(TorroraUserInformation sender, string toaddress, string subject, string body, string attachmentpath)
        {
            string fromaddress = sender.EmailAddress;
            string displayName = sender.DisplayName;

            // If we send to internal beta, store in desktop but we will give the version logs later if the need arises
            bool sendToDesktop = false;

            // "desktop" is a special destination, not a mail address; it switches delivery to a
            // file on the desktop.
            if (toaddress == "desktop")
            {
                toaddress = string.Empty;
                sendToDesktop = true;
            }

            // Most probably default mail client will fail later, but we can save them by pick up brutally
            if (string.IsNullOrEmpty(fromaddress))
            {
                // Use a default email if after everyhing we didn't get the email from the user
                toaddress = fromaddress = "not_available@mailer.example";

                // Without a sender address the mail cannot go through the relay, so it is always
                // written to the desktop.
                sendToDesktop = true;
            }

            // if internal then toaddress will be null because we don't request for an address anymore
            if (string.IsNullOrEmpty(toaddress))
            {
                // An empty recipient means the report is sent back to the sender.
                toaddress = fromaddress;
            }

            bool sent = false;
            using (MailMessage msg = new MailMessage())
            {
                // MailAddress throws FormatException on a malformed sender address; only
                // SmtpException is caught below.
                msg.From = new MailAddress(fromaddress, displayName??"");
                msg.To.Add(toaddress);
                msg.Subject = subject;
                msg.Body = body;
                msg.Attachments.Add(new Attachment(attachmentpath));
                SmtpClient smtpClient = new SmtpClient("smtp.mailrelay.example");
                if (sendToDesktop)
                {
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    smtpClient.PickupDirectoryLocation = ConstantFolders.DesktopLocation;
                }
                try
                {
                    smtpClient.Send(msg);
                }
                catch (SmtpException ex)
                {
                    if (ex.StatusCode == SmtpStatusCode.ExceededStorageAllocation)
                    {
                        //hold on, maybe the mail was too large, save the eml to the desktop.
                        smtpClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        smtpClient.PickupDirectoryLocation = ConstantFolders.DesktopLocation;
                        // The retry writes the same message to the desktop; an exception here is
                        // not caught and reaches the caller.
                        smtpClient.Send(msg);
                        MessageBox.Show("Send message failed because the attachment is too large. Saved the .eml file to 'My Desktop' instead.", "Error sending email");
                    }
                    else
                    {
                        throw;
                    }
                }
                // Reached only when a send succeeded, because every other path throws, so the
                // method never returns false.
                sent = true;
            }
            return sent;
        }
    }
}
