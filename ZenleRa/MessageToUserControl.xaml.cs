/*
 * Lets the user pick one recipient for a new message by typing at least three characters of a
 * name. Each key release restarts a two-second timer, and a search runs on its tick or at once on
 * Return. The search either queries users through SearchUser or filters the session's contacts,
 * depending on the radio button. Picking a result inserts a ContactForMessageUserControl at index
 * 1 of the contacts panel, replacing any earlier pick, and GetSelectContact reads it back. Show
 * resets this state before showing the control, and the cancel button raises
 * OnCanceledNewMessageMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;

namespace ZenleRa
{
    public delegate void CanceledNewMessageMode();

    /// <summary>
    /// Interaction logic for MessageToUserControl.xaml
    /// </summary>
    public partial class MessageToUserControl : UserControl
    {
        /// <summary>
        /// Delays the search: it is stopped on every key release and at the start of each search,
        /// so it fires only after two seconds with no further typing.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;

        public MessageToUserControl()
        {
            InitializeComponent();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        /// <summary>
        /// Raised with no arguments when the cancel button is clicked; if nothing is attached, the
        /// click does nothing.
        /// </summary>
        public event CanceledNewMessageMode OnCanceledNewMessageMode;

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (OnCanceledNewMessageMode != null)
            {
                this.OnCanceledNewMessageMode();
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            SearchUserOrContact();
        }

        /// <summary>
        /// The selected item is a Contact when the contacts were filtered and a User when users
        /// were searched. Both become the same chip, built from a person id and a name.
        /// </summary>
        private void listViewSearchedContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ContactForMessageUserControl contact = null;

            Contact selectedContact = listViewSearchedContacts.SelectedItem as Contact;
            if (selectedContact != null)
            {
                contact = new ContactForMessageUserControl(selectedContact.PersonId, selectedContact.Name);
            }
            else
            {
                User user = listViewSearchedContacts.SelectedItem as User;
                if (user != null)
                {
                    contact = new ContactForMessageUserControl(user.SecurityData.PersonId, user.Name);
                }
            }

            if (contact != null)
            {
                // After a pick the panel holds three children, so the old pick at index 1 is
                // removed before the new one goes in. This keeps at most one recipient.
                if (this.panelContatcts.Children.Count == 3)
                    this.panelContatcts.Children.RemoveAt(1);

                this.panelContatcts.Children.Insert(1, contact);
                this.textBoxContactName.Text = String.Empty;
                this.listViewSearchedContacts.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// For example, typing "ana" and pausing searches two seconds later, while Return with
        /// "ana" searches at once. With fewer than three characters, the results are cleared and
        /// hidden, and no search runs.
        /// </summary>
        private void textBoxContactName_KeyUp(object sender, KeyEventArgs e)
        {
            this.dispatcherTimer.Stop();

            if (this.textBoxContactName.Text.Length >= 3)
            {
                if(e.Key == Key.Return)
                {
                    SearchUserOrContact();
                }
                else
                {
                    this.dispatcherTimer.Start();
                }
            }
            else
            {
                if(this.listViewSearchedContacts != null)
                {
                    this.listViewSearchedContacts.ItemsSource = null;
                    this.listViewSearchedContacts.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Hides and empties the results list, clears the name box and removes any picked
        /// recipient. Any exception along the way is swallowed.
        /// </summary>
        private void InitializeFields()
        {
            try
            {
                if (this.listViewSearchedContacts != null) this.listViewSearchedContacts.Visibility = System.Windows.Visibility.Hidden;
                this.listViewSearchedContacts.ItemsSource = null;
                this.textBoxContactName.Text = String.Empty;
                if (this.panelContatcts.Children.Count == 3)
                    this.panelContatcts.Children.RemoveAt(1);
            }
            catch { }
        }

        /// <summary>
        /// Each Show starts from a clean state, so a reopened control has no recipient. Hide leaves
        /// the state alone until the next Show.
        /// </summary>
        public void Show()
        {
            this.InitializeFields();
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Hide()
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        private void SearchUserOrContact()
        {
            // Stopping here keeps a pending tick from running the same search again after Return
            // started it.
            this.dispatcherTimer.Stop();

            try
            {
                IEnumerable<object> filtrados;
                // Both branches match on the lower-cased text. The user search also gets the
                // signed-in user's security data.
                String text = this.textBoxContactName.Text.ToLower();
                if (this.radioUsers.IsChecked.Value)
                {
                    filtrados = GallaVia.RenviNix.Connection.SearchUser.Search(SystemSession.Instance.User.SecurityData, text);

                    // ToList forces the cast, so a search result that is not a User throws here
                    // and ends in the catch.
                    List<User> users = filtrados.Cast<User>().ToList();

                    //Quitamos el propio usuario de entre los resultados
                    users.RemoveAll(u => u.SecurityData.PersonId == SystemSession.Instance.User.SecurityData.PersonId);
                    
                    filtrados = users;
                }
                else
                {
                    // A contact matches by its name or a social user name, when it is not the
                    // signed-in user and has an XMPP entry.
                    if (SystemSession.Instance.ContactsManager != null)
                        filtrados = SystemSession.Instance.ContactsManager.Contacts
                            .Where(c => (c.Name.ToLower().Contains(text) ||
                                         c.SocialContacts.Count(s => s.UserName.Contains(text)) > 0) &&
                                         c.PersonId != SystemSession.Instance.User.SecurityData.PersonId &&
                                         c.SocialContacts.Count(s => s.ComType.Equals(ContactType.XMPP)) > 0);
                    else
                        filtrados = new List<Contact>();
                }

                // In the contacts branch filtrados is a deferred Where query. Count() runs the
                // filter once, and the list view runs it again when it reads ItemsSource.
                if (filtrados.Count() > 0)
                {
                    this.labelNoResults.Visibility = System.Windows.Visibility.Hidden;
                    this.listViewSearchedContacts.Visibility = System.Windows.Visibility.Visible;
                    this.listViewSearchedContacts.ItemsSource = filtrados;
                }
                else
                {
                    this.listViewSearchedContacts.Visibility = System.Windows.Visibility.Hidden;
                    this.labelNoResults.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch
            {
                // Any failure, such as the search call throwing or no signed-in user, closes the
                // list and shows "No hay resultados".
                this.listViewSearchedContacts.Visibility = System.Windows.Visibility.Hidden;
                this.labelNoResults.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns a new Contact that carries only the picked recipient's PersonId and Name, or
        /// null when no one is picked.
        /// </summary>
        public Contact GetSelectContact()
        {
            Contact ret = null;

            // The label and the text box are always there; a third child at index 1 is the picked
            // recipient.
            if (this.panelContatcts.Children.Count > 2)
            {
                ContactForMessageUserControl child = this.panelContatcts.Children[1] as ContactForMessageUserControl;
                ret = new Contact();
                ret.PersonId = child.PersonId;
                ret.Name = child.PersonName;
            }

            return ret;
        }
    }
}
