/*
 * Shows one user's photo, name and user name, and in new-contact mode lets the user add them as a
 * Selmevia contact. Each of the four dependency properties routes to one shared handler, which
 * updates only the visual tied to the property that changed, so the properties can be set in any
 * order. The add handler reads the current property values back, builds a contact from them and
 * hands it to the session's ContactsManager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GallaVia.RenviNix.Connection;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for UserUserControl.xaml
    /// </summary>
    public partial class UserUserControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// All four properties share one change callback, and WPF calls it only when a value
        /// differs from the previous one. A NewContactMode left at its default false never fires
        /// it, so buttonAdd then keeps whatever visibility the XAML gives it.
        /// </summary>
        public static readonly DependencyProperty ImageUrlProperty =
                   DependencyProperty.Register("ImageUrl",
                                 typeof(String),
                                 typeof(UserUserControl),
                                 new PropertyMetadata(UserUserControl.OnDependencyPropertyChanged));

        public static readonly DependencyProperty ContactNameProperty =
                 DependencyProperty.Register("ContactName",
                               typeof(String),
                               typeof(UserUserControl),
                               new PropertyMetadata(UserUserControl.OnDependencyPropertyChanged));

        public static readonly DependencyProperty UserNameProperty =
                 DependencyProperty.Register("UserName",
                               typeof(String),
                               typeof(UserUserControl),
                               new PropertyMetadata(UserUserControl.OnDependencyPropertyChanged));

        public static readonly DependencyProperty NewContactModeProperty =
                 DependencyProperty.Register("NewContactMode",
                               typeof(Boolean),
                               typeof(UserUserControl),
                               new PropertyMetadata(UserUserControl.OnDependencyPropertyChanged));

        #endregion

        #region constructor

        public UserUserControl()
            : base()
        {
            this.InitializeComponent();

        }
        #endregion

        #region Properties  

        public String ImageUrl
        {
            get { return (String)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }

        public String ContactName
        {
            get { return (String)GetValue(ContactNameProperty); }
            set { SetValue(ContactNameProperty, value); }
        }

        public String UserName
        {
            get { return (String)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public Boolean NewContactMode
        {
            get { return (Boolean)GetValue(NewContactModeProperty); }
            set { SetValue(NewContactModeProperty, value); }
        }
        #endregion

        #region DependencyPropertyChange treatment

        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as UserUserControl).DependencyPropertyChanged(e);
        }

        private void DependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            Uri resource;

            if (e.Property.Name.Equals("ImageUrl"))
            {
                string currentImageUrl = (String)e.NewValue;
                // Null, empty or relative URLs fall back to the frame image, given here as a
                // relative pack URI resolved against the application.
                if (!Uri.TryCreate(currentImageUrl, UriKind.Absolute, out resource))
                    resource = new Uri("/ZenleRa;component/Images/photoframe.png", UriKind.Relative);

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.Default;
                bitmap.UriSource = resource;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.EndInit();

                imageContact.Source = bitmap;
            }

            // The checks are separate ifs, but each callback carries one property, so exactly one
            // branch runs.
            if (e.Property.Name.Equals("ContactName"))
            {
                String contactName = (String)e.NewValue;
                textBlockName.Text = contactName;
            }

            if (e.Property.Name.Equals("UserName"))
            {
                String userName = (String)e.NewValue;
                textBlockUserName.Text = userName;
            }

            if (e.Property.Name.Equals("NewContactMode"))
            {
                Boolean isNewContact = (Boolean)e.NewValue;
                // Only this property decides whether the add button shows: true shows it, false
                // collapses it.
                buttonAdd.Visibility = (isNewContact ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }

        }
        #endregion

        #region Events

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every "h@" is removed, not just a leading one. The stripped name is used both
                // for the request and for the Selmevia social entry. A null UserName throws here and
                // ends in the error message.
                string userName = UserName.Replace("h@", string.Empty);

                // The request carries the session user's security data and the current private
                // mode. Any exception from here on, including one from Create, shows the error
                // message instead of the success one.
                var contact = AddContact.Create(SystemSession.Instance.User.SecurityData, userName, GallaVia.RenviNix.Model.ContactType.Selmevia, SystemSession.Instance.PrivateMode);
                contact.Name = ContactName;
                contact.ImageUrl = ImageUrl;
                // The new contact gets exactly one social entry, Selmevia, under the stripped
                // name, replacing any list Create may have set.
                contact.SocialContacts = new System.Collections.Generic.List<GallaVia.RenviNix.Model.SocialContact>()
                {
                     new GallaVia.RenviNix.Model.SocialContact() { ComType = GallaVia.RenviNix.Model.ContactType.Selmevia, UserName = userName}
                };
                // Without a ContactsManager the contact is not handed anywhere, yet the success
                // message is still shown.
                if (SystemSession.Instance.ContactsManager != null)
                    SystemSession.Instance.ContactsManager.AddContact(contact);

                MessageBox.Show(Globalization.SelmeviaDictionary.searchUser_AddContact, "Ooops", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception)
            {
                // Every exception type lands here; only the localized error is shown and the
                // exception itself is discarded.
                MessageBox.Show(Globalization.ErrorMessages.searchUser_AddContact, "Ooops", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
        #endregion
}
