/*
 * Lets the signed-in user invite people by email. The click handler splits the semicolon-separated
 * address field, checks and normalises each entry with MailAddress, and sends the joined list, the
 * message and the current culture's two-letter language code to the invite call.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Windows;
using ZenleRa.Globalization;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for InviteContactPopup.xaml
    /// </summary>
    public partial class InviteContactPopup
    {
        public InviteContactPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides Window.Show instead of overriding it, so a call through a Window-typed reference
        /// still opens a modeless window.
        /// </summary>
        public new void Show()
        {
            this.ShowDialog();
        }

        private void buttonSendInvite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StringBuilder destinations = new StringBuilder();
                string[] emailsToSend = textBoxEmail.Text.Split(';');
                foreach (string email in emailsToSend)
                {
                    if (string.IsNullOrWhiteSpace(email)) continue;
                    if (destinations.Length > 0) destinations.Append(";");
                    // An invalid address throws here, so nothing is sent.
                    var destination = new MailAddress(email.Trim());
                    destinations.Append(destination.Address);
                }
                GallaVia.RenviNix.Connection.InviteToContact.Invite(
                    SystemSession.Instance.User.SecurityData,
                    destinations.ToString(),
                    textBoxMessage.Text,
                    SelmeviaDictionary.Culture.TwoLetterISOLanguageName);
                MessageBox.Show(SelmeviaDictionary.sendInvite_InviteSended, "", MessageBoxButton.OK, MessageBoxImage.Information);
                // The fields are cleared only after a successful send.
                textBoxEmail.Text = string.Empty;
                textBoxMessage.Text = string.Empty;
            }
            catch
            {
                // Any parse or send failure shows this warning and keeps the typed text.
                MessageBox.Show(ErrorMessages.sendInvite_SendInvite, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
