/*
 * Shows one contact's photo, name, Selmevia and social-network details, and lets the user open
 * social profiles, invite someone or start a chat. Assigning the Contact dependency property is
 * the only way the display is built. WPF calls the static change callback, which forwards to an
 * instance method. That method resets every widget and then turns on the ones the contact's
 * SocialContacts call for. The click handlers later read the same Contact back through the
 * property. Starting a chat registers a MessagesManager in the shared SystemSession before
 * ContactDetailsChatSelmevia is raised.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GallaVia.RenviNix.Model;
using System.Diagnostics;
using GallaVia.RenviNix.Connection;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for ContactUserControl.xaml
    /// </summary>
    public partial class ContactUserControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with a change callback, which WPF invokes only when the stored value changes,
        /// so assigning the same Contact instance again does not rebuild the view.
        /// </summary>
        public static readonly DependencyProperty ContactProperty =
                    DependencyProperty.Register("Contact",
                                                typeof(Contact),
                                                typeof(ContactUserControl),
                                                new PropertyMetadata(ContactUserControl.OnDependencyPropertyChanged));


        #endregion

        #region constructor

        public ContactUserControl()
            : base()
        {
            this.InitializeComponent();

        }
        #endregion

        #region Properties   

        public Contact Contact
        {
            get { return (Contact)GetValue(ContactProperty); }
            set { SetValue(ContactProperty, value); }
        }

        #endregion

        #region DependencyPropertyChange treatment

        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as ContactUserControl).DependencyPropertyChanged(e);
        }

        private void DependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only Contact uses this callback, so this test always passes here, but it would keep
            // other properties out of this branch if more were routed to the method.
            if (e.Property.Name.Equals("Contact"))
            {
                var contact = (Contact)e.NewValue;

                Uri resource;

                // An ImageUrl that is null, empty or not an absolute URI falls back to the frame
                // image packed in the application assembly.
                if (!Uri.TryCreate(contact.ImageUrl, UriKind.Absolute, out resource))
                    resource = new Uri("pack://application:,,,/ZenleRa;component/Images/photoframe.png", UriKind.Absolute);

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole image into memory at EndInit, so the source is not kept
                // open afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = resource;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.EndInit();

                imageContact.Source = bitmap;
                textBlockName.Text = contact.Name;
                // Every widget is reset before the loop because the control is reused as Contact
                // changes; without this, icons and buttons from the previous contact would stay
                // visible.
                textBlockUserNameSelmevia.Text = string.Empty;
                imageTwitter.Margin = new Thickness(0, 0, 5, 0);
                imageTwitter.Visibility = Visibility.Collapsed;
                imageFacebook.Visibility = Visibility.Collapsed;
                textBlockUserNameSocial.Text = string.Empty;
                buttonProfileFacebook.Visibility = Visibility.Collapsed;
                buttonProfileTwitter.Visibility = Visibility.Collapsed;
                buttonChatSelmevia.Visibility = Visibility.Collapsed;
                // Invite is the default. Only a Selmevia entry in SocialContacts hides it.
                buttonInvite.Visibility = Visibility.Visible;
                expanderDetails.IsExpanded = false;


                // Entries are handled in list order and share textBlockUserNameSocial, so the last
                // Twitter or Facebook entry with a non-blank name wins: for Twitter "ann" then
                // Facebook "bob", the text ends as "bob" while both profile buttons show.
                foreach (var sc in contact.SocialContacts)
                {
                    if (sc.ComType == ContactType.Selmevia)
                    {
                        textBlockUserNameSelmevia.Text = sc.UserName;
                        // The chat button stays hidden when the contact is the session user, but
                        // Invite is hidden either way.
                        if (contact.PersonId != SystemSession.Instance.User.SecurityData.PersonId)
                        {
                            buttonChatSelmevia.Visibility = Visibility.Visible;
                            buttonChatSelmevia.Content = String.Format("{0} {1}", Globalization.SelmeviaDictionary.contactDetails_ChatSelmevia, sc.UserName);
                        }
                        buttonInvite.Visibility = Visibility.Collapsed;
                    }

                    if (sc.ComType == ContactType.Twitter)
                    {
                        imageTwitter.Visibility = Visibility.Visible;
                        // The icon shows for any Twitter entry, but the profile button only when
                        // there is a name to build its link from.
                        if (!string.IsNullOrWhiteSpace(sc.UserName))
                        {
                            textBlockUserNameSocial.Text = sc.UserName;
                            buttonProfileTwitter.Visibility = Visibility.Visible;
                            labelButtonProfileTwitter.Content = String.Format("{0} {1}", Globalization.SelmeviaDictionary.contactDetails_ProfileTwitter, sc.UserName);
                        }

                    }

                    if (sc.ComType == ContactType.Facebook)
                    {
                        imageFacebook.Visibility = Visibility.Visible;
                        if (!string.IsNullOrWhiteSpace(sc.UserName))
                        {
                            textBlockUserNameSocial.Text = sc.UserName;
                            buttonProfileFacebook.Visibility = Visibility.Visible;
                            labelButtonProfileFacebook.Content = String.Format("{0} {1}", Globalization.SelmeviaDictionary.contactDetails_ProfileFacebook, sc.UserName);
                        }
                    }

                }
                // The Twitter icon's right margin grows from 5 to 30 whenever the Facebook icon is
                // shown, whether or not the Twitter icon is.
                if (imageFacebook.Visibility == Visibility.Visible)
                    imageTwitter.Margin = new Thickness(0, 0, 30, 0);

                imageBlocked.Visibility = contact.Blocked ? Visibility.Visible : Visibility.Collapsed;
            }


        }

        #endregion

        #region Events

        public event ContactChanged ContactDetailsChatSelmevia;

        private void buttonProfileFacebook_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same test that showed the button; DefaultIfEmpty(null) with FirstOrDefault
            // gives null when nothing matches, and then the click does nothing.
            var contactSocial = Contact.SocialContacts.DefaultIfEmpty(null).FirstOrDefault(s => s.ComType == ContactType.Facebook && !string.IsNullOrWhiteSpace(s.UserName));
            if (contactSocial != null)
            {
                string linkProfile = string.Format("http://api.chatprofiles.example/iphone/facebook.php?profile_id={0}&device=iPad", contactSocial.UserName);
                // Process.Start on a bare address lets the shell open it with the default handler;
                // the event is marked handled only when a link was opened.
                Process.Start(new ProcessStartInfo(linkProfile));
                e.Handled = true;
            }
        }

        private void buttonProfileTwitter_Click(object sender, RoutedEventArgs e)
        {
            var contactSocial = Contact.SocialContacts.DefaultIfEmpty(null).FirstOrDefault(s => s.ComType == ContactType.Twitter && !string.IsNullOrWhiteSpace(s.UserName));
            if (contactSocial != null)
            {
                // Uses the same profile page as Facebook, passing the Twitter name as postId.
                string linkProfile = string.Format("http://api.chatprofiles.example/iphone/facebook.php?profile_id=twitter_pessoa_id&postId={0}&device=iPad", contactSocial.UserName);
                Process.Start(new ProcessStartInfo(linkProfile));
                e.Handled = true;
            }
        }

        private void buttonInvite_Click(object sender, RoutedEventArgs e)
        {
            InviteContactPopup popup = new InviteContactPopup();
            // ShowDialog blocks until the invite popup closes.
            popup.ShowDialog();
        }

        #endregion

        private void buttonChatSelmevia_Click(object sender, RoutedEventArgs e)
        {
            var session = SystemSession.Instance;

            if (session.PrivateMode)
            {
                // A manager is created only if none exists for this PersonId, so repeated clicks
                // reuse it; private and normal mode keep separate dictionaries, and the third
                // argument matches the mode.
                if (!session.PrivateContactMessages.ContainsKey(Contact.PersonId))
                    session.PrivateContactMessages.Add(Contact.PersonId, new MessagesManager(session.User.SecurityData, Contact.PersonId, true));
            }
            else
            {
                if (!session.ContactMessages.ContainsKey(Contact.PersonId))
                    session.ContactMessages.Add(Contact.PersonId, new MessagesManager(session.User.SecurityData, Contact.PersonId, false));
            }


            // The details are collapsed before subscribers are told to open the chat.
            expanderDetails.IsExpanded = false;

            if (ContactDetailsChatSelmevia != null)
                this.ContactDetailsChatSelmevia(Contact);
        }

    }
}
