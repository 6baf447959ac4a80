/*
 * Runs the main chat window for the signed-in user. It binds the contacts list, the
 * recent-conversations list and the message list to managers held by the SystemSession singleton,
 * and rebinds them when private mode changes. Sent text and uploaded files go through PostMessage
 * and AddFile, and the returned message is added to a per-person MessagesManager that is created
 * on first use. Two reused BackgroundWorkers send typing notices and read receipts off the UI
 * thread. A ten-second timer refreshes the unread badge, and closing the window either logs out or
 * saves the session.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Exceptions;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;

namespace ZenleRa
{
    /// <summary>
    /// Lógica de interacción para SelmeviaWindow.xaml
    /// </summary>
    public partial class SelmeviaWindow : Window
    {
        /// <summary>
        /// Reads the singleton on each access rather than caching it in the window.
        /// </summary>
        SystemSession session { get { return SystemSession.Instance; } }
        /// <summary>
        /// The typing state last reported for the open conversation. It is set on the UI thread and
        /// read later by the typing worker and by its completion handler.
        /// </summary>
        bool userIsTyping;
        /// <summary>
        /// Both workers are reused for the window's lifetime, so every start is guarded by IsBusy,
        /// because RunWorkerAsync on a busy worker throws.
        /// </summary>
        BackgroundWorker backgroundWorkerUserIsTyping;
        BackgroundWorker backgroundWorkerSetRead;
        DispatcherTimer dispatcherTimerNotification;

        public SelmeviaWindow()
        {
            InitializeComponent();

            // The XAML title ends in "GallaVia - ", so this produces "GallaVia - <user name>".
            Title += session.User.UserName;

            // Contacts
            if (session.ContactsManager == null)
            {
                // A manager is created only when the session has none yet, using the mode that is
                // current when the window is built.
                session.AddContactManager(new ContactsManager(session.PrivateMode));
            }
            contacts.Manager = session.ContactsManager;

            // Recents
            if (session.RecentsManager == null)
            {
                session.AddRecentsManager(new RecentMessagesManager(session.PrivateMode));
            }
            recentMessages.Manager = session.RecentsManager;

            // Notifications
            dispatcherTimerNotification = new DispatcherTimer();
            // The badge is refreshed every ten seconds, and also right after a read receipt
            // completes.
            dispatcherTimerNotification.Interval = new TimeSpan(0, 0, 10);
            dispatcherTimerNotification.Tick += new EventHandler(dispatcherTimerNotification_Tick);
            dispatcherTimerNotification.Start();

            // ListView
            listViewMessages.OnUserReadMessagesFrom += new UserReadMessagesFromHandler(listViewMessages_UserReadMessagesFrom);
            // While messages are being edited, the whole input area is disabled so nothing can be
            // sent at the same time.
            listViewMessages.OnMessagesInEditMode += new MessagesInEditMode(listViewMessages_MessagesInEditMode);
            
            // BackgroundWorkerUserIsTyping
            backgroundWorkerUserIsTyping = new BackgroundWorker();
            backgroundWorkerUserIsTyping.WorkerSupportsCancellation = true;
            backgroundWorkerUserIsTyping.DoWork += new DoWorkEventHandler(backgroundWorkerUserIsTyping_DoWork);
            backgroundWorkerUserIsTyping.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerUserIsTyping_RunWorkerCompleted);

            // BackgroundWorkerSetRead
            backgroundWorkerSetRead = new BackgroundWorker();
            backgroundWorkerSetRead.WorkerSupportsCancellation = true;
            backgroundWorkerSetRead.DoWork += new DoWorkEventHandler(backgroundWorkerSetRead_DoWork);
            backgroundWorkerSetRead.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerSetRead_RunWorkerCompleted);

            SetImageProfile(session.User.ImageUrl);
            // Until the first message is sent, new-message mode leaves the list unbound to any
            // manager.
            recentMessages.NewMessageRequested += (s, e) => { listViewMessages.NewMessageMode = true; };
            recentMessages.SelectionChanged += new RecentMessegeSelectionChanged(recentMessages_SelectionChanged);
            contacts.ContactDetailsChatSelmevia += new ContactChanged(contactDetails_ContactDetailsChatSelmevia);
        }
        private void dispatcherTimerNotification_Tick(object sender, EventArgs e)
        {
            UpdateRecentBadge();
        }
        #region Chat Message

        private void buttonSentMessage_Click(object sender, RoutedEventArgs e)
        {
            // PersonId 0 means no conversation is open; in that case, or when the text is blank,
            // the click does nothing.
            ulong personId = listViewMessages.PersonId;
            if (!string.IsNullOrWhiteSpace(textBoxMessage.Text) && personId != 0)
            {
                try
                {
                    // The post runs synchronously on the UI thread. The text box is cleared only
                    // after it succeeds, so the text of a failed message stays for another try.
                    Message message = PostMessage.Post(session.User.SecurityData, personId, textBoxMessage.Text, ContactType.Person, session.PrivateMode);

                    textBoxMessage.Text = string.Empty;
                    MessagesManager messagesManager = null;
                    // Private and normal conversations are kept in separate dictionaries keyed by
                    // person id, and a manager is created the first time a message goes to that
                    // person.
                    if (session.PrivateMode)
                    {
                        if (!session.PrivateContactMessages.ContainsKey(personId))
                        {
                            session.PrivateContactMessages.Add(personId, new MessagesManager(session.User.SecurityData, personId, session.PrivateMode));
                        }
                        
                        messagesManager = session.PrivateContactMessages[personId];
                    }
                    else
                    {
                        if (!session.ContactMessages.ContainsKey(personId))
                        {
                            session.ContactMessages.Add(personId, new MessagesManager(session.User.SecurityData, personId, session.PrivateMode));
                        }
                        messagesManager = session.ContactMessages[personId];
                    }
                    messagesManager.AddSentMessage(message);
                    // In new-message mode the list is not yet bound, so after the first send it is
                    // switched to the recipient's manager and name.
                    if (listViewMessages.NewMessageMode)
                    {
                        listViewMessages.Manager = messagesManager;
                        listViewMessages.ContactName = listViewMessages.NewMessageContactName;
                    }
                    listViewMessages.NewMessageMode = false;
                }
                catch (PostMessageException)
                {
                    // A PostMessageException gets its own warning; every other failure shows the
                    // generic send error.
                    MessageBox.Show(Globalization.ErrorMessages.postMessage_Blocked, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch (Exception)
                {
                    MessageBox.Show(Globalization.ErrorMessages.chatMessage_Send, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        private void textBoxMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing notices are sent only on changes of state. For example, typing "hola" reaches
            // length 4 and sends a notice. Lengths 1 to 3 send nothing, and clearing the box to
            // length 0 sends the opposite notice. A change that arrives while the worker is busy
            // is dropped.
            if (!listViewMessages.NewMessageMode && !backgroundWorkerUserIsTyping.IsBusy)
            {
                ulong personId = listViewMessages.PersonId;
                if (personId != 0)
                {
                    int length = textBoxMessage.Text.Length;
                    if (length > 3 && !userIsTyping)
                    {

                        userIsTyping = true;
                        backgroundWorkerUserIsTyping.RunWorkerAsync(personId);
                    }
                    else if (length == 0 && userIsTyping)
                    {
                        userIsTyping = false;
                        backgroundWorkerUserIsTyping.RunWorkerAsync(personId);
                    }
                }

            }
        }
        /// <summary>
        /// The person id comes from the selected recent item, so nothing is sent when no recent
        /// item is selected or while the worker is busy.
        /// </summary>
        private void textBoxMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            // Cleared before the worker starts, because the worker reads this field when it calls
            // UserIsTyping.IsTyping.
            userIsTyping = false;
            if (!listViewMessages.NewMessageMode)
            {
                if (recentMessages.SelectedItem != null && !backgroundWorkerUserIsTyping.IsBusy)
                {
                    ulong personId = recentMessages.SelectedItem.PersonId;
                    backgroundWorkerUserIsTyping.RunWorkerAsync(personId);
                }
            }           
        }


        void listViewMessages_UserReadMessagesFrom(ulong readPersonId)
        {
            // A read request that arrives while a receipt is still being sent is dropped instead
            // of queued.
            if (!backgroundWorkerSetRead.IsBusy)
            {
                backgroundWorkerSetRead.RunWorkerAsync(readPersonId);
            }
        }        
        void listViewMessages_MessagesInEditMode(bool isEditing)
        {
            // A value of true for editing disables the chat input; false enables it again.
            gridChatMessage.IsEnabled = !isEditing;
        }


        #endregion

        private void GallaViaPrincipal_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A failed private logout is ignored so that it cannot stop the window from closing.
            if (session.PrivateMode)
            {
                try
                {
                    PrivateLogout.Logout(session.User.SecurityData);
                }
                catch { }
            }

            // Logout is set only by the logout button. This branch stops the workers and the
            // timer, unbinds the list, drops the session and reopens the login window.
            if (session.Logout)
            {
                backgroundWorkerSetRead.CancelAsync();
                backgroundWorkerUserIsTyping.CancelAsync();
                // The timer is stopped before the session is removed because each tick reads
                // session.RecentsManager.
                dispatcherTimerNotification.Stop();
                listViewMessages.Manager = null;                
                session.RemoveInstance();
                LoginWindow newLogin = new LoginWindow();
                newLogin.Show();
            }
            else
            {
                // When the window closes without a logout, the session is saved only if automatic
                // login is enabled.
                if (session.AutomaticLogin)
                    session.Serialize();     
            }            
        }


        #region Image Message

        private void buttonUploadFile_Click(object sender, RoutedEventArgs e)
        {
            // personId and the mode are captured here, so the uploaded file is added to this
            // conversation even if the user switches to another one during the upload.
            ulong personId = listViewMessages.PersonId;
            bool isPrivate = session.PrivateMode;

            // An upload needs an open conversation to attach the file to.
            if (personId == 0)
            {
                MessageBox.Show(Globalization.ErrorMessages.chatMessage_Upload_NeedContact, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            OpenFileDialog dlg = new OpenFileDialog();
            // The filter limits the dialog to pictures, video, PDF, Office documents and archives.
            dlg.Filter = "Pictures|*.bmp;*.jpg;*.jpeg;*.png;*.gif|Video|*.mov|PDF|*.pdf|Word|*.doc;*.docx|Excel|*.xls;*.xlsx|PowerPoint|*.ppt;*.pptx;*.pps;*.ppsx|Compresses|*.zip;*.rar";

            if (dlg.ShowDialog() == true)
            {
                fileUploadProgress.Visibility = Visibility.Visible;

                BackgroundWorker backgroundWorkerFileUpload = new BackgroundWorker();
                backgroundWorkerFileUpload.DoWork += new DoWorkEventHandler((s, ea) =>
                {
                    try
                    {
                        // This runs on the worker thread; the lambda captures dlg.FileName and
                        // personId from the click.
                        ea.Result = AddFile.Add(session.User.SecurityData, dlg.FileName, FileType.Chat_Person, personId);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                });

                backgroundWorkerFileUpload.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, ev) =>
                {
                    try
                    {
                        // Any upload error, including one rethrown from DoWork, ends in the catch,
                        // which hides the progress bar and shows a warning.
                        if (ev.Error != null) throw new Exception();

                        Message receivedMessage = ev.Result as Message;
                        // The captured isPrivate picks the dictionary, so a mode switch during the
                        // upload does not redirect the file's message.
                        var messagesManagers = isPrivate ? session.PrivateContactMessages : session.ContactMessages;
                        if (!messagesManagers.ContainsKey(personId))
                            messagesManagers.Add(personId, new MessagesManager(session.User.SecurityData, personId, isPrivate));
                        messagesManagers[personId].AddSentMessage(receivedMessage);
                        fileUploadProgress.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception)
                    {
                         fileUploadProgress.Visibility = Visibility.Collapsed;
                         MessageBox.Show(Globalization.ErrorMessages.chatMessage_Upload, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                });

                backgroundWorkerFileUpload.RunWorkerAsync();
            }
        }

        #endregion

        private void recentMessages_SelectionChanged(RecentMessage recent)
        {
            // A null selection clears the message list and leaves the upload indicator as it is.
            if (recent == null)
            {
                listViewMessages.Manager = null;
                return;
            }

            fileUploadProgress.Visibility = Visibility.Collapsed;
            
            listViewMessages.ContactName = recent.Name;
            // The dictionary indexer throws if no manager exists for the person, so this path
            // requires one to have been added already.
            if (session.PrivateMode)                
                listViewMessages.Manager = session.PrivateContactMessages[recent.PersonId];
            else
                listViewMessages.Manager = session.ContactMessages[recent.PersonId];

            // Opening a conversation always leaves edit and new-message modes.
            listViewMessages.EditMode = false;
            listViewMessages.NewMessageMode = false;

                
        }        

        #region Private

        /// <summary>
        /// The popup is modal, and its PrivateModeEnabled event performs the switch into private
        /// mode.
        /// </summary>
        private void buttonPrivate_Click(object sender, RoutedEventArgs e)
        {
            LoginPrivatePopup login = new LoginPrivatePopup();
            login.PrivateModeEnabled += new PrivateModeEnable(loginPrivateMode_PrivateModeEnabled);
            login.ShowDialog();
        }
        private void buttonNotPrivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (session.PrivateMode)               
                {
                    PrivateLogout.Logout(session.User.SecurityData);
                }
            }
            catch { }
        
            // The lists are rebound to whatever managers the session reports after PrivateMode is
            // cleared, and the open conversation is closed.
            session.PrivateMode = false;             
            contacts.Manager = session.ContactsManager;
            recentMessages.Manager = session.RecentsManager;
            listViewMessages.Manager = null;
            buttonPrivate.Visibility = Visibility.Visible;
            buttonNotPrivate.Visibility = Visibility.Collapsed;
            // Removes the title suffix that loginPrivateMode_PrivateModeEnabled appends.
            Title = Title.Replace(string.Format(" - {0}", Globalization.SelmeviaDictionary.loginPrivate_Title), string.Empty);
        }
        private void loginPrivateMode_PrivateModeEnabled(bool isEnabled)
        {
            // The suffix is appended whether or not isEnabled is true; when it is false, the
            // contact and recent lists are left unbound.
            Title += string.Format(" - {0}", Globalization.SelmeviaDictionary.loginPrivate_Title);
            if (isEnabled)
            {
                contacts.Manager = session.ContactsManager;
                recentMessages.Manager = session.RecentsManager;
            }            
            else
            {
                contacts.Manager = null;
                recentMessages.Manager = null;
            }
            
            listViewMessages.Manager = null;
            buttonPrivate.Visibility = Visibility.Collapsed;
            buttonNotPrivate.Visibility = Visibility.Visible;
        }
        #endregion

        private void buttonLogout_Click(object sender, RoutedEventArgs e)
        {
            session.Logout = true;            
            this.Close();            
        }

        private void buttonProfile_Click(object sender, RoutedEventArgs e)
        {
            ProfilePopup profile = new ProfilePopup();
            // After a successful save, the header image is reloaded from the session user.
            profile.ProfileUpdated += new EventHandler((s, ea) => { SetImageProfile(session.User.ImageUrl); });
            profile.Show();            
        }


        private void contactDetails_ContactDetailsChatSelmevia(Contact contact)
        {
            listViewMessages.ContactName = contact.Name;
            if (session.PrivateMode)
                listViewMessages.Manager = session.PrivateContactMessages[contact.PersonId];
            else
                listViewMessages.Manager = session.ContactMessages[contact.PersonId];

            listViewMessages.EditMode = false;
            listViewMessages.NewMessageMode = false;
            // Focus moves to the input so the user can type in the chosen conversation at once.
            textBoxMessage.Focus();
        }


         private void textBoxMessage_KeyUp(object sender, KeyEventArgs e)
        {
            // Shift+Return appends a CRLF and moves the caret to the end. Return alone calls the
            // send handler directly.
            if (e.Key == Key.Return)
            {             
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    textBoxMessage.Text += "\r\n";
                    textBoxMessage.CaretIndex = textBoxMessage.Text.Length;
                }
                else
                {
                    buttonSentMessage_Click(this, new RoutedEventArgs());
                }
            }
        }

        #region Profile

        /// <summary>
        /// Loads the session user's image URL into the profile button, or uses the packaged photo
        /// frame when it is not an absolute URI.
        /// </summary>
        void SetImageProfile(string imageUrl)
        {
            Uri imageUri;
            if (!Uri.TryCreate(session.User.ImageUrl, UriKind.Absolute, out imageUri))
            {
                imageUri = new Uri("/ZenleRa;component/Images/photoframe.png", UriKind.Relative);
            }

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.Default;
            image.UriSource = imageUri;
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.EndInit();
            buttonProfileImage.Source = image;
        }

        #endregion

        #region Recent messages

        void UpdateRecentBadge()
        {
            // The badge shows the total unread count across all recents and is hidden at zero.
            if (session.RecentsManager.Recents.TotalMessagesNotRead > 0)
            {
                badgeRecents.Visibility = Visibility.Visible;
                badgeRecents.Quantity = session.RecentsManager.Recents.TotalMessagesNotRead;
            }
            else
            {
                badgeRecents.Visibility = Visibility.Collapsed;
            }
        }

        #endregion


        #region Background Workers

        void backgroundWorkerSetRead_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The argument is the person id passed as a boxed ulong by RunWorkerAsync.
                ulong personId = (ulong)e.Argument;
                SetReadMessage.SetRead(session.User.SecurityData, personId);
                // The id is handed to the completion handler, which updates local state on the UI
                // thread.
                e.Result = personId;
            }
            catch (Exception)
            {
                throw;
            }
        }
        void backgroundWorkerSetRead_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled)
            {
                try
                {
                    ulong personId = (ulong)e.Result;
                    // The local recents are marked read and the badge is refreshed right away
                    // instead of waiting for the next timer tick; any error here is swallowed.
                    session.RecentsManager.Recents.Read(personId);
                    UpdateRecentBadge();
                }
                catch { return; }
            }
        }
        void backgroundWorkerUserIsTyping_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ulong personId = (ulong)e.Argument;

                if (personId != 0)
                {
                    MessagesManager manager = null;
                    // The mode is read when the worker runs, not when it was started.
                    if (session.PrivateMode)
                    {
                        manager = session.PrivateContactMessages[personId];
                    }
                    else
                    {
                        manager = session.ContactMessages[personId];
                    }
                    // A typing notification needs the id of the last message that is not a typing
                    // notice, so nothing is sent for a conversation with no such message.
                    if (manager.Messages.Any(m => !m.UserIsTyping))
                    {
                        // For example, if the messages have ids 5 and 6 and a later typing notice
                        // has id 7, lastId is 6.
                        ulong lastId = manager.Messages.Last(m => !m.UserIsTyping).Id;
                        UserIsTyping.IsTyping(session.User.SecurityData, personId, lastId, !userIsTyping);
                    }
                }
                // The id is returned even when no notice was sent, so the completion handler can
                // still act on it.
                e.Result = personId;
            }
            catch (Exception)
            {
                throw;
            }
        }
        void backgroundWorkerUserIsTyping_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled)
            {
                try
                {
                    ulong personId = (ulong)e.Result;
                    // If the user is still typing when the notice completes, a read receipt for
                    // that person is also requested through the same guarded handler the message
                    // list uses.
                    if (userIsTyping && personId != 0)
                    {
                        listViewMessages_UserReadMessagesFrom(personId);
                    }
                }
                catch { return; }
            }
        }

        #endregion
    }
}
