/*
 * Shows a contacts list bound to a ContactsManager's collection, with a name filter and an edit
 * mode that exposes private, block and delete actions for the selected contact. Assigning Manager
 * binds the list, subscribes to collection changes and switches between an empty-state grid and
 * the data grid. In edit mode, the selection handler sets the captions of the private and block
 * buttons, and their click handlers read those captions back to decide whether to set or clear the
 * flag. Each handler calls EditContact.Edit first and then updates the manager's collection and
 * the session's lists. A contact passed up from a child control is forwarded through the
 * ContactDetailsChatSelmevia event.
 */
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;
using ZenleRa.Globalization;
using ZenleRa.Utilitys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for ContactsUserControl.xaml
    /// </summary>
    public partial class ContactsUserControl : UserControl
    {
        #region [ Fields ]

        DateTime lastSearchDate;
        /// <summary>
        /// Assigned only through Manager; the collection handler and the private, block and delete
        /// handlers read its Contacts.
        /// </summary>
        ContactsManager manager;
        System.ComponentModel.BackgroundWorker backgroundWorker;
        System.Windows.Threading.DispatcherTimer dispatcherTimer;

        #endregion

        #region [ Constructor ]

        public ContactsUserControl()
        {
            InitializeComponent();
            // The sort applies to the list's view, so contacts show alphabetically whatever their
            // order in the manager's collection, including after the remove and re-insert done
            // when blocking.
            this.listViewContatos.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
        }

        #endregion

        #region [ Properties ]

        SystemSession session
        {
            get { return SystemSession.Instance; }
        }

        /// <summary>
        /// Registered with no change callback, so the button toggling in the setter below runs only
        /// when the property is assigned, not when the value changes through SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(
                "EditMode", typeof(Boolean), typeof(ContactsUserControl));

        bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set
            {
                this.SetValue(EditModeProperty, value);

                // With the selection cleared, the selection handler returns early on null, so the
                // private, block and delete buttons stay hidden until a contact is picked again.
                listViewContatos.SelectedItem = null;

                buttonAdd.Visibility    = value ? Visibility.Collapsed : Visibility.Visible;
                buttonInvite.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                buttonEdit.Visibility   = value ? Visibility.Collapsed : Visibility.Visible;

                buttonCancelEdit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

                // Hidden rather than Collapsed keeps the space these buttons take in the layout.
                buttonPrivate.Visibility = Visibility.Hidden;
                buttonBlock.Visibility = Visibility.Hidden;
                buttonDelete.Visibility = Visibility.Hidden;
            }
        }

        public ContactsManager Manager
        {
            set
            {
                // The previous manager is deactivated and its CollectionChanged handler detached
                // before it is replaced.
                if (this.manager != null) { this.manager.Deactive(); this.manager.Contacts.CollectionChanged -= managerContacts_CollectionChanged; }

                this.manager = value;

                // A null manager only empties the list; the empty-state and data grids keep their
                // current visibility.
                if (this.manager == null)
                {
                    listViewContatos.ItemsSource = null;
                }
                else
                {
                    // Leaving edit mode on every new manager stops an earlier edit session from
                    // carrying over to the new list.
                    EditMode = false;

                    listViewContatos.ItemsSource = this.manager.Contacts;

                    this.manager.Contacts.CollectionChanged += managerContacts_CollectionChanged;
                    this.manager.Active();

                    // The prompt or the list is shown as the new manager's contacts stand now.
                    managerContacts_CollectionChanged(this, null);
                }
            }
        }
        /// <summary>
        /// Raised by contactUserControl_ContactDetailsChatSelmevia when a child control reports a
        /// contact.
        /// </summary>
        public event ContactChanged ContactDetailsChatSelmevia;

        #endregion

        #region [ Methods ]

        private void managerContacts_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Runs on every add, remove or reset of the collection, and once from the Manager
                // setter with null arguments, which is harmless because neither argument is read.
                if (this.manager.Contacts.Count == 0)
                {
                    gridEmpty.Visibility = Visibility.Visible;
                    gridHasData.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridEmpty.Visibility = Visibility.Hidden;
                    gridHasData.Visibility = Visibility.Visible;
                }
            }
            catch
            {
                // Se der algum erro simplesmente não faz nada!
            }
        }

        #endregion

        #region [ User Events ]

        private void buttonAdd_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            searchUserAddContact.Visibility = Visibility.Visible;
        }
        private void buttonEdit_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.EditMode = true;
        }
        private void buttonCancelEdit_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.EditMode = false;
        }
        private void buttonPrivate_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                bool setar = true;
                // The button text, set by the selection handler, decides the direction.
                if ((buttonPrivate.Content as string) == SelmeviaDictionary.contacts_Not_Private)
                    setar = false;

                // The contact is removed from the list only after the server call returns. If it
                // is being made private (setar true), it is also dropped from recents; if it is
                // being made public, it is dropped from the private message store.
                Contact contact = listViewContatos.SelectedItem as Contact;

                // The private flag goes in the fifth argument; the block handler fills the fourth
                // and the delete handler the sixth, and the unused slots stay null.
                EditContact.Edit(this.session.User.SecurityData, contact.PersonId, 0, null, setar, null, null);

                this.manager.Contacts.Remove(contact);

                if(setar)
                    session.RecentsManager.Recents.Remove(contact.PersonId);
                else
                    session.PrivateContactMessages.Remove(contact.PersonId);
            }
            catch (Exception)
            {
                // The failure message follows the same caption test, so a failed un-private shows
                // contacts_NotPrivate instead of contacts_Private.
                String message = ErrorMessages.contacts_Private;
                if ((buttonPrivate.Content as string) == SelmeviaDictionary.contacts_Not_Private)
                    message = ErrorMessages.contacts_NotPrivate;

                MessageBox.Show(message,"Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void buttonBlock_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                bool setar = true;
                // A caption of contacts_Unlock means the contact is blocked now, so setar becomes
                // false and the call unblocks it.
                if ((buttonBlock.Content as String) == SelmeviaDictionary.contacts_Unlock)
                    setar = false;

				Contact contactClicked = listViewContatos.SelectedItem as Contact;
				EditContact.Edit(this.session.User.SecurityData, contactClicked.PersonId, 0, setar, null, null, null);
				// The local Blocked flag changes only after the server call succeeds, so a failure
				// leaves the contact's state as it was.
				contactClicked.Blocked = setar;

                // Atualizar a lista*
                var contactToBlock = this.manager.Contacts.DefaultIfEmpty(null).SingleOrDefault(c => c.PersonId == contactClicked.PersonId);

                if (contactToBlock != null)
                {
                    // Clearing the selection before the replace keeps the list from holding a
                    // selection on the entry that is about to be removed.
                    this.listViewContatos.SelectedItem = null;

                    // Removing and re-inserting at the same index makes the collection raise
                    // change notifications for that position, so the list redraws the entry with
                    // its new blocked state.
                    int indexContact = this.manager.Contacts.IndexOf(contactToBlock);

                    this.manager.Contacts.RemoveAt(indexContact);
                    this.manager.Contacts.Insert(indexContact, contactClicked);
                }
            }
            catch (Exception)
            {
                String message = "Não foi possível bloquear o contato.\nTente novamente.";
                if ((buttonBlock.Content as String) == SelmeviaDictionary.contacts_Unlock)
                    message = "Não foi possível desbloquear o contato.\nTente novamente.";

                MessageBox.Show(message, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void buttonDelete_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {

				// MessageBoxResult.No is the default, so pressing Enter on the dialog does not
				// delete.
				MessageBoxResult result = MessageBox.Show(SelmeviaDictionary.confirm_DeleteContact, SelmeviaDictionary.confirm_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

				if (result == MessageBoxResult.Yes)
				{
					// When the server call throws after the user confirms, the contact stays in
					// the list and the delete warning shows.
					Contact contact = listViewContatos.SelectedItem as Contact;

					EditContact.Edit(this.session.User.SecurityData, contact.PersonId, 0, null, null, true, null);
					this.manager.Contacts.Remove(contact);

					// Once deleted, the contact's PersonId is also cleared from recents and from
					// the regular message store.
					this.session.RecentsManager.Recents.Remove(contact.PersonId);
					this.session.ContactMessages.Remove(contact.PersonId);
				}

            }
            catch (Exception)
            {
                MessageBox.Show(ErrorMessages.contacts_Delete, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void textBoxUsername_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxUsername.Text.Length > 0)
            {
                if (buttonCancelSearch.Visibility == Visibility.Collapsed)
                {
                    buttonCancelSearch.Visibility = Visibility.Visible;
                }

                // The typed text and each name pass through the same Encode, so they are compared
                // in the same form; Contains is an ordinal, case-sensitive match. Each item is
                // cast to Person.
                String localSearchText = RemoveSpecialCharacters.Encode(textBoxUsername.Text);
                listViewContatos.Items.Filter = c => RemoveSpecialCharacters.Encode(((Person)c).Name).Contains(localSearchText);
            }
            else
            {
                // When the box is emptied, the filter and the cancel button are reset, but only if
                // a filter is currently set.
                if (listViewContatos.Items.Filter != null)
                {
                    buttonCancelSearch.Visibility = Visibility.Collapsed;
                    listViewContatos.Items.Filter = null;
                }

            }

        }

        private void buttonCancelSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text does not raise KeyUp, so the filter must be cleared here directly
            // rather than through textBoxUsername_KeyUp.
            listViewContatos.Items.Filter = null;
            textBoxUsername.Text = String.Empty;
            buttonCancelSearch.Visibility = Visibility.Collapsed;
        }

        private void listViewContatos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Contact SelectedItem = listViewContatos.SelectedItem as Contact;

            if (SelectedItem != null)
            {
                if (EditMode)
                {
                    // Contacts with no Selmevia social contact get no private or block button, but
                    // delete stays available for them.
                    if (SelectedItem.SocialContacts.Count(s => s.ComType == ContactType.Selmevia) == 0)
                    {
                        buttonPrivate.Visibility = Visibility.Hidden;
                        buttonBlock.Visibility = Visibility.Hidden;
                        buttonDelete.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        buttonPrivate.Visibility = Visibility.Visible;
                        buttonPrivate.Content = SelmeviaDictionary.contacts_Private;
                        if (SelectedItem.Private)
                        {
                            buttonPrivate.Content = SelmeviaDictionary.contacts_Not_Private;
                        }

                        buttonBlock.Visibility = Visibility.Visible;
                        buttonBlock.Content = SelmeviaDictionary.contacts_Block;
                        if (SelectedItem.Blocked)
                        {
                            buttonBlock.Content = SelmeviaDictionary.contacts_Unlock;
                        }
                    }

                    buttonDelete.Visibility = Visibility.Visible;
                }
                else
                {
                    // Outside edit mode the selection is undone at once, so clicking a contact
                    // leaves nothing selected. The clear re-enters this handler with a null item,
                    // which is ignored.
                    listViewContatos.SelectedItem = null;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#")]
        private void buttonAddFirstContact_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            this.searchUserAddContact.Visibility = Visibility.Visible;
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#")]
        private void buttonInviteFirstContact_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            // Each click opens a new modeless popup; nothing keeps earlier ones from staying open.
            InviteContactPopup popup = new InviteContactPopup();
            popup.Show();
        }

        private void buttonInvite_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            InviteContactPopup popup = new InviteContactPopup();
            popup.Show();
        }

        private void contactUserControl_ContactDetailsChatSelmevia(Contact contact)
        {
            // The null check covers the case where nothing has subscribed to the event.
            if (this.ContactDetailsChatSelmevia != null)
            {
                this.ContactDetailsChatSelmevia(contact);
            }
        }

        #endregion
    }
}
