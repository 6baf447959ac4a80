/*
 * Shows one conversation from a MessagesManager as a WPF list, grouped by the calendar day of each
 * message's CreatedDate, and lets the user select messages to delete or mark private. Assigning
 * Manager binds its Messages collection, subscribes to its change notification and activates it.
 * When there are messages it also scrolls to the newest one and raises OnUserReadMessagesFrom at
 * most once per assigned manager. The EditMode and NewMessageMode setters switch buttons, the top
 * bar and the messageTo panel, and deactivate or drop the manager. Two value converters at the end
 * turn a sender id into a bool and a DateTime into its short date text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GallaVia.RenviNix.Model;
using System.Collections.Generic;
using System.Linq;
using GallaVia.RenviNix.Connection;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZenleRa.Globalization;

namespace ZenleRa
{
    public partial class ListViewMessages : UserControl
    {        
        /// <summary>
        /// Registered without metadata, so the default is false. The side effects live only in the
        /// CLR setter below, so a binding that calls SetValue directly would change the value
        /// without toggling any buttons or the manager.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
           DependencyProperty.Register(
               "EditMode",                   
               typeof(bool), 
               typeof(ListViewMessages));

        public static readonly DependencyProperty NewMessageModeProperty =
              DependencyProperty.Register(
                  "NewMessageMode",
                  typeof(bool),
                  typeof(ListViewMessages));

        /// <summary>
        /// Becomes true once OnUserReadMessagesFrom has been raised for the current manager. Each
        /// manager assignment resets it, so the event fires at most once per assignment, either
        /// from the setter or from the first non-empty change notification.
        /// </summary>
        private bool readMessages;
        /// <summary>
        /// Null when no conversation is shown, including for the whole time NewMessageMode is on.
        /// </summary>
        private MessagesManager manager;

        public ListViewMessages()
        {
            InitializeComponent();           
            readMessages = false;
            
            // Cancelling on the messageTo panel goes through the NewMessageMode setter, so the
            // panel is hidden and the top bar comes back.
            messageTo.OnCanceledNewMessageMode += new CanceledNewMessageMode(messageTo_OnCanceledNewMessageMode); 

            // Grouping runs CreatedDate through DateTimeConverter, so messages sent at 09:00 and
            // 18:00 on the same day produce the same short date string and fall into one group.
            listViewMessages.Items.GroupDescriptions.Add(new PropertyGroupDescription("CreatedDate", new DateTimeConverter()));            
        }


        private void messageTo_OnCanceledNewMessageMode()
        {
            NewMessageMode = false;
        }

        #region Bindeable Properties

        #region mode
        /// <summary>
        /// Order in the setter: store the value, clear the selection, swap the buttons, notify
        /// listeners, then deactivate the manager on entry or reactivate it on exit.
        /// manager_CollectionChanged also ignores notifications while this is true, so the list is
        /// not re-bound while the user is selecting.
        /// </summary>
        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set
            {
                try
                {
                    SetValue(EditModeProperty, value);
                    // Clearing first means each edit session starts with nothing selected.
                    listViewMessages.SelectedItem = null;
                
                    // Edit is shown only outside edit mode, and the other four buttons only inside
                    // it. The Manager setter can override Edit's visibility again.
                    buttonEdit.Visibility = value ? Visibility.Collapsed : Visibility.Visible;                  
                    buttonSelectAll.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    buttonDelete.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    buttonPrivate.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    buttonCancelEdit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

                    if (OnMessagesInEditMode != null)
                    {
                        OnMessagesInEditMode(value);
                    }

                    if (manager != null)
                    {
                        if (value)
                        {                        
                            manager.Deactive();
                        }
                        else
                        {
                            // Active is called only when the manager is not already active, so
                            // leaving edit mode never activates it twice.
                            if (!manager.IsActive)
                                manager.Active();
                        }                        
                    }                
                }
                catch { }
            }
        }

        public bool NewMessageMode
        {
            get { return (bool)GetValue(NewMessageModeProperty); }
            set
            {
                try
                {
                    SetValue(NewMessageModeProperty, value);
                
                    if (value)
                    {
                        if (manager != null)
                        {
                            // Assigning null through the Manager property runs its full setter,
                            // which unsubscribes the handler, clears ItemsSource and blanks the
                            // contact name. A manager must be assigned again to show a
                            // conversation after this mode.
                            manager.Deactive();
                            Manager = null;
                        }
                    
                        messageTo.Show();
                        topBar.Visibility = System.Windows.Visibility.Collapsed;
                    }                                       
                    else
                    {
                        messageTo.Hide();
                        topBar.Visibility = System.Windows.Visibility.Visible;
                     }

                }
                catch { }
            }
        }
        #endregion

        public string ContactName
        {
            set
            {
                textBlockContactName.Text = value;
            }                                
        }

        /// <summary>
        /// In new-message mode the id comes from the contact picked in messageTo, otherwise from
        /// the manager. It is 0 when neither is available, for example new-message mode with no
        /// contact chosen yet.
        /// </summary>
        public ulong PersonId
        {
            get
            {
                ulong personId = 0;
                
                if (NewMessageMode)
                {
                    var selectedContact = messageTo.GetSelectContact();
                    if (selectedContact != null)
                        personId = selectedContact.PersonId;
                }
                else 
                {
                    if (manager != null)
                        personId = manager.PersonId;                    
                }

                return personId;
            }
        }     
       
        #region private/manager
        /// <summary>
        /// Write-only. The previous manager is deactivated and unsubscribed before the field
        /// changes, so it can no longer re-bind or scroll this list after being replaced.
        /// </summary>
        public MessagesManager Manager
        {           
            set
            {                                
                if (manager != null)
                {
                    manager.Deactive();                    
                    manager.CollectionChanged -= new MessageCollectionChange(manager_CollectionChanged);
                }

                manager = value;                
                // Read state and the Edit button are reset here and restored below only if the new
                // manager already has messages.
                readMessages = false;
                buttonEdit.Visibility = Visibility.Collapsed ;
                
                if (manager == null)
                {                    
                    listViewMessages.ItemsSource = null;
                    ContactName = string.Empty;
                }        
                else    
                {
                    // Only the last message is checked. If it is flagged UserIsTyping, it is
                    // removed from the manager's own collection before binding, not just hidden
                    // from view.
                    if (manager.Messages.Count > 0 && manager.Messages.Last().UserIsTyping)
                    {
                        manager.Messages.Remove(manager.Messages.Last());                                
                    }

                    listViewMessages.ItemsSource = manager.Messages;                    
                    // The handler is attached each time a manager is assigned and detached when it
                    // is replaced. It is what refreshes and scrolls the list when the manager
                    // reports changes.
                    manager.CollectionChanged += new MessageCollectionChange(manager_CollectionChanged);

                    manager.Active();

                    // With an empty collection nothing is scrolled or marked as read here. The
                    // first change notification with items does that later, but it does not show
                    // the Edit button.
                    if (manager.Messages.Count > 0)
                    {
                        ScrollViewToEnd(); 

                        readMessages = true;  
                        if (OnUserReadMessagesFrom != null)
                            OnUserReadMessagesFrom(manager.PersonId);                  

                        buttonEdit.Visibility = Visibility.Visible;
                    }

                    topBar.Visibility = System.Windows.Visibility.Visible;
                }           
            }
        }

        /// <summary>
        /// Returns the name of the contact currently picked in messageTo, or an empty string when
        /// none is picked. It does not check NewMessageMode.
        /// </summary>
        public string NewMessageContactName
        {
            get {                

                var selectedContact = messageTo.GetSelectContact();
                if (selectedContact != null)
                {                    
                    return selectedContact.Name;
                }
                                       
                return string.Empty;                                        
            }
        }

        /// <summary>
        /// Raised by the current manager only. Outside edit mode it re-assigns the same collection,
        /// scrolls to the end and raises the read event only if it has not yet been raised for this
        /// manager.
        /// </summary>
        void manager_CollectionChanged()
        {
            if (!EditMode)
            {            
                listViewMessages.ItemsSource = manager.Messages; 

                if (listViewMessages.Items.Count > 0)
                {
                    ScrollViewToEnd();

                    if (!readMessages)
                    {                                    
                        readMessages = true;
                        if (OnUserReadMessagesFrom != null)
                            OnUserReadMessagesFrom(manager.PersonId);
                    }           
                }
            }
        }
       
        /// <summary>
        /// Requires the list's template to be applied, with its first visual child a Decorator
        /// whose Child is the ScrollViewer. Otherwise a cast yields null and the next line throws.
        /// </summary>
        private void ScrollViewToEnd()
        {           
            var border = VisualTreeHelper.GetChild(listViewMessages, 0) as Decorator;
            var scrollViewer = border.Child as ScrollViewer;
            scrollViewer.ScrollToEnd();
        }
        #endregion

        #endregion

        #region events
        /// <summary>
        /// Raised with the PersonId of the conversation whose messages were shown.
        /// </summary>
        public event UserReadMessagesFromHandler OnUserReadMessagesFrom;
        /// <summary>
        /// Raised with the new EditMode value each time the EditMode setter runs.
        /// </summary>
        public event MessagesInEditMode OnMessagesInEditMode;                
        #endregion

        #region events handlers

        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {           
            EditMode = true;
        }

        /// <summary>
        /// Nothing happens without a selection or without a Yes answer, and the dialog defaults to
        /// No.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {            
            if (listViewMessages.SelectedItems.Count > 0)
            {
                var dlgResult = MessageBox.Show(SelmeviaDictionary.confirm_DeleteMessage, SelmeviaDictionary.confirm_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (dlgResult == MessageBoxResult.Yes)
                {
                    try
                    {
                     var selectedMessages = listViewMessages.SelectedItems.Cast<Message>();                        
                        if (selectedMessages != null)
                        {
                            // This compares counts only, so selecting every message counts as
                            // "all" and uses a single DeleteAll for the whole conversation instead
                            // of per-message calls.
                            if (selectedMessages.Count() == manager.Messages.Count())                        
                            {
                                DeleteMessage.DeleteAll(SystemSession.Instance.User.SecurityData, manager.PersonId);
                                manager.Messages.Clear();                        
                            }
                            else
                            {
                                // In a partial selection, the current user's messages and the
                                // partner's messages are deleted in separate calls. For example,
                                // selecting 3 of 5 messages, 2 own and 1 from the partner, makes
                                // two Delete calls. A message whose From matches neither id is
                                // neither deleted nor removed.
                                var senderMessages = selectedMessages
                                          .Where(m => m.From == SystemSession.Instance.User.SecurityData.PersonId);

                                if (senderMessages != null && senderMessages.Count() > 0)
                                {
                                    DeleteMessage.Delete(SystemSession.Instance.User.SecurityData, senderMessages.ToList());
                                    // senderMessages is a lazy query over SelectedItems, and removing
                                    // messages from the bound collection also changes the
                                    // selection. Copying it to a list first keeps the loop from
                                    // enumerating a collection that changes under it.
                                    var messagesToRemove = new List<Message>(senderMessages);                                    
                                    foreach (var msg in messagesToRemove)
                                    {
                                        manager.Messages.Remove(msg);                                        
                                    }
                                }
                                
                                senderMessages = selectedMessages.Where(m => m.From == manager.PersonId);
                                if (senderMessages != null && senderMessages.Count() > 0)
                                {
                                    DeleteMessage.Delete(SystemSession.Instance.User.SecurityData, senderMessages.ToList());
                                    var messagesToRemove = new List<Message>(senderMessages);
                                    foreach (var msg in messagesToRemove)
                                    {
                                        manager.Messages.Remove(msg);
                                    }                                    
                                }                            
                            }

                            // Reached only if no call threw. On an exception, the error box is
                            // shown and edit mode stays on with the selection as it was.
                            EditMode = false;
                        }                        
                    }
                    catch(System.Exception )
                    {
                        MessageBox.Show(ErrorMessages.listMessages_Delete, "Ooops!", MessageBoxButton.OK);
                    }                    
                }
                
            }
        }

        /// <summary>
        /// Uses the same split by sender as a partial delete, but calls SetPrivate with true and
        /// has no "select all" shortcut. Messages that are made private are removed from the local
        /// list just like deleted ones.
        /// </summary>
        private void buttonPrivate_Click(object sender, RoutedEventArgs e)
        {            
            if (listViewMessages.SelectedItems.Count > 0)
            {
                var dlgResult = MessageBox.Show(SelmeviaDictionary.confirm_PrivateMessages, SelmeviaDictionary.confirm_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (dlgResult == MessageBoxResult.Yes)
                {
                    try
                    {           
                        var selectedMessages = listViewMessages.SelectedItems.Cast<Message>();
                        if (selectedMessages != null)
                        {
                            var senderMessages = selectedMessages.Where(m => m.From == SystemSession.Instance.User.SecurityData.PersonId);
                            if (senderMessages != null && senderMessages.Count() > 0)
                            {
                                SetPrivateMessage.SetPrivate(SystemSession.Instance.User.SecurityData, senderMessages.ToList(), true);
                                var messagesToRemove = new List<Message>(senderMessages);
                                foreach (var msg in messagesToRemove)
                                {
                                    manager.Messages.Remove(msg);
                                }
                            }
                        
                             senderMessages = selectedMessages.Where(m => m.From == manager.PersonId);
                            if (senderMessages != null && senderMessages.Count() > 0)
                            {
                                SetPrivateMessage.SetPrivate(SystemSession.Instance.User.SecurityData, senderMessages.ToList(), true);
                                var messagesToRemove = new List<Message>(senderMessages);
                                foreach (var msg in messagesToRemove)
                                {
                                    manager.Messages.Remove(msg);
                                }                            
                            }
                        
                            // Leaving edit mode here reactivates the manager and restores the
                            // normal buttons.
                            EditMode = false;
                        }
                    }
                    catch (System.Exception )
                    {
                        MessageBox.Show(ErrorMessages.listMessages_Private, "Ooops!", MessageBoxButton.OK);
                    }                        
                }
            }
        }

        private void buttonCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            EditMode = false;
        }

        /// <summary>
        /// This button is visible only in edit mode, and that is the only mode in which
        /// listViewMessages_SelectionChanged keeps a selection.
        /// </summary>
        private void buttonSelectAll_Click(object sender, RoutedEventArgs e)
        {            
            listViewMessages.Focus();
            listViewMessages.SelectAll();
        }                     

        /// <summary>
        /// Outside edit mode any selection is cleared at once. Clearing it raises this event again
        /// with nothing selected, which changes nothing further.
        /// </summary>
        private void listViewMessages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!EditMode)
            {
                listViewMessages.SelectedItem = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Unboxes the value as a ulong and returns a bool that is true when it equals the signed-in
    /// user's PersonId, whatever the attribute declares. Any other boxed type throws
    /// InvalidCastException.
    /// </summary>
    [ValueConversion(typeof(short), typeof(string))]
    public class AlignmentConverter : IValueConverter
    {

        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            var personId = (ulong)value;
            return personId == SystemSession.Instance.User.SecurityData.PersonId;
        }

        public object ConvertBack(object value, Type targetType,
         object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Used for grouping in the constructor. The culture argument is ignored, and ToShortDateString
    /// formats with the current thread culture.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            return ((DateTime)value).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            // Conversion back is not possible, so null is returned for any input.
            return null;
        }
    }
}
