/*
 * Shows a one-line status label for a chat message, reading its five dependency properties once
 * when the control loads. Nothing is written while the typing flag is set. For messages whose
 * sender matches the current session user, the label is right-aligned and shows the localized
 * delivery status plus the sent time. For any other sender it shows only the creation time.
 */
using GallaVia.RenviNix.Model;
using ZenleRa.Globalization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for MessageStatus.xaml
    /// </summary>
    public partial class MessageStatus : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the defaults are 0, the enum default, DateTime.MinValue
        /// and false, and there is no change callback.
        /// </summary>
        public static readonly DependencyProperty PersonFromProperty = DependencyProperty.Register("PersonFrom", typeof(ulong), typeof(MessageStatus));
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(MessageStatusType), typeof(MessageStatus));
        public static readonly DependencyProperty CreatedDateProperty = DependencyProperty.Register("CreatedDate", typeof(DateTime), typeof(MessageStatus));
        public static readonly DependencyProperty SentDateProperty = DependencyProperty.Register("SentDate", typeof(DateTime), typeof(MessageStatus));
        public static readonly DependencyProperty UserIsTypingProperty = DependencyProperty.Register("UserIsTyping", typeof(bool), typeof(MessageStatus));

        public MessageStatus()
        {
            InitializeComponent();
        }
        public ulong PersonFrom
        {
            get { return (ulong)GetValue(PersonFromProperty); }
            set { SetValue(PersonFromProperty, value); }
        }
        public MessageStatusType Status
        {
            get { return (MessageStatusType)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        public DateTime CreatedDate
        {
            get { return (DateTime)GetValue(CreatedDateProperty); }
            set { SetValue(CreatedDateProperty, value); }
        }
        public DateTime SentDate
        {
            get { return (DateTime)GetValue(SentDateProperty); }
            set { SetValue(SentDateProperty, value); }
        }
        public bool UserIsTyping
        {
            get { return (bool)GetValue(UserIsTypingProperty); }
            set { SetValue(UserIsTypingProperty, value); }
        }
        /// <summary>
        /// The label is built only here, so properties changed after loading do not refresh it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {          
            if (!UserIsTyping)
            {
                string status = String.Empty;
                switch (Status)
                {
                    case MessageStatusType.Sent: status = SelmeviaDictionary.messageStatus_Sent; break;
                    case MessageStatusType.Pushed: status = SelmeviaDictionary.messageStatus_Pushed; break;
                    case MessageStatusType.Read: status = SelmeviaDictionary.messageStatus_Read; break;
                    // Any status value not listed above falls back to the Sent text.
                    default: status = SelmeviaDictionary.messageStatus_Sent;break;

                }
                // This needs SystemSession.Instance.User and its SecurityData to be set before the
                // control loads.
                if (PersonFrom == SystemSession.Instance.User.SecurityData.PersonId)
                {
                    labelStatus.HorizontalContentAlignment = HorizontalAlignment.Right;

                    string time = SentDate.ToShortTimeString();

                    // Only the calendar dates are compared, so a message created at 23:59 and sent
                    // at 00:01 the next day shows its sent date as well as the time, both in the
                    // current culture's short formats.
                    if (CreatedDate.Date != SentDate.Date) time = String.Format("{0} {1}", SentDate.ToShortDateString(), SentDate.ToShortTimeString());

                    labelStatus.Content = String.Format("{0} {1}", status, time);
                }
                else
                {
                    // Other senders' messages show no status, only when they were created.
                    labelStatus.Content = CreatedDate.ToShortTimeString();
                }
            }
        }
    }
}
