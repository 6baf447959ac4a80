/*
 * Keeps a contact list in step with the server by polling in the background. The timer tick,
 * Manage and the completion handler form a loop. The timer is stopped while a BackgroundWorker
 * runs the queries. The completion handler merges the results into the observable list and, while
 * the manager is active, restarts the three-minute timer. Each query sends the date kept from the
 * previous successful result, and those dates plus the list are the only serialized state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Input;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Connection;

namespace ZenleRa
{
    /// <summary>
    /// Carries the worker's query results to the completion handler through DoWorkEventArgs.Result;
    /// DeletedContacts and PrivateContacts stay null for a private manager.
    /// </summary>
    public class ContactsResultInfo
    {
        public ListContactsResultInfo Contacts { get; set; }
        public ListContactsResultInfo DeletedContacts { get; set; }
        public ListContactsResultInfo PrivateContacts { get; set; }
    }

    /// <summary>
    /// DataContractSerializer does not run the constructor, so a deserialized instance has a null
    /// worker and timer, and isPrivate and active read false; Active and AddContact rebuild the
    /// worker and timer in that case.
    /// </summary>
    [DataContract]
    public class ContactsManager
    {
        private bool isPrivate;
        private bool active;

        /// <summary>
        /// One incremental date per query; each starts at MinValue, which is what the first poll
        /// sends.
        /// </summary>
        [DataMember]
        private DateTime lastSearch;

        [DataMember]
        private DateTime lastSearchDeleted;

        [DataMember]
        private DateTime lastSearchPrivate;

        private ObservableCollection<Contact> contacts;

        private DispatcherTimer dispatcherTimer;
        private BackgroundWorker worker;

        [DataMember]
        public ObservableCollection<Contact> Contacts
        {
            get { return this.contacts; }
            set { this.contacts = value; }
        }

        public bool IsActive
        {
            get { return active; }
        }

        public bool IsPrivate
        {
            get { return isPrivate; }
        }

        public ContactsManager(bool isPrivate)
        {
            this.isPrivate = isPrivate;
            this.active = true;

            contacts = new ObservableCollection<Contact>();
            this.lastSearch = DateTime.MinValue;
            this.lastSearchDeleted = DateTime.MinValue;
            this.lastSearchPrivate = DateTime.MinValue;
            CreateBackgroundWorker();
        }

        private void CreateBackgroundWorker()
        {
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            dispatcherTimer = new DispatcherTimer();
            // The three minutes count from the end of the previous run, because the timer is
            // stopped while the worker is busy and restarted only on completion.
            dispatcherTimer.Interval = new TimeSpan(0, 3, 0);

            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        /// <summary>
        /// Starts a poll at once instead of waiting for a tick; the busy check avoids the exception
        /// RunWorkerAsync throws during a run, and that run's completion then restarts the timer.
        /// </summary>
        private void Manage()
        {
            dispatcherTimer.Stop();

            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        public void Active()
        {
            if (worker == null)
            {
                CreateBackgroundWorker();
            }

            this.active = true;
            this.Manage();
        }

        /// <summary>
        /// Only clears the flag, so a tick can still start one more run; its completion then leaves
        /// the timer off.
        /// </summary>
        public void Deactive()
        {
            this.active = false;
        }

        public void Stop()
        {
            try
            {
                dispatcherTimer.Stop();
                this.active = false;
                worker.CancelAsync();
            }
            catch
            {
            }
        }

        public void AddContact(Contact contact)
        {
            if (this.worker == null)
            {
                CreateBackgroundWorker();
            }

            this.Contacts.Add(contact);
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!worker.IsBusy)
            {
                dispatcherTimer.Stop();
                worker.RunWorkerAsync();
            }
            // Asks WPF to re-evaluate command CanExecute state on every tick, even when the worker
            // is still busy.
            CommandManager.InvalidateRequerySuggested();
        }
        
        /// <summary>
        /// Runs off the UI thread. A private manager issues one query with its private flag set.
        /// Otherwise a second query sets that flag to true with its own date. A third passes null
        /// for it and true in the next argument with the deleted date. A rethrown exception reaches
        /// the completion handler as e.Error.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ListContactsResultInfo result = ListContacts.List(SystemSession.Instance.User.SecurityData, lastSearch, null, this.isPrivate, null, null, 0);
                var data = new ContactsResultInfo() { Contacts = result };

                if (!this.isPrivate)
                {
                    data.PrivateContacts = ListContacts.List(SystemSession.Instance.User.SecurityData, lastSearchPrivate, null, !this.isPrivate, null, null, 0);
                    data.DeletedContacts = ListContacts.List(SystemSession.Instance.User.SecurityData, lastSearchDeleted, null, null, true, null, 0);
                }

                e.Result = data;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A failed or cancelled run leaves every date and the list unchanged but still restarts
        /// the timer while active, so the poll is retried three minutes later.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled)
            {
                this.lastSearch = DateTime.Now;

                ContactsResultInfo data = e.Result as ContactsResultInfo;

                if (data.Contacts != null)
                {
                    var lastSearchDate = data.Contacts.LastSearch;
                    // The next poll sends the server's date plus one second; if Contacts is null
                    // or carries MinValue, the local clock set above is used instead.
                    if (lastSearchDate != DateTime.MinValue)
                        this.lastSearch = lastSearchDate.AddSeconds(1);

                    if (this.contacts == null)
                    {
                        this.contacts = new ObservableCollection<Contact>(data.Contacts.Contacts);
                    }
                    else
                    {
                        foreach (var item in data.Contacts.Contacts)
                        {
                            try
                            {
                                // Upserts by PersonId: the old entry is removed and the fetched
                                // one appended, so updated contacts move to the end. If several
                                // entries share the PersonId, SingleOrDefault throws, the catch
                                // skips the removal and the item is still added.
                                var contact = this.contacts.DefaultIfEmpty(null).SingleOrDefault(c => c.PersonId == item.PersonId);
                                if (contact != null)
                                {
                                    this.contacts.Remove(contact);
                                }
                            }
                            catch { }
                            this.contacts.Add(item);
                        }
                    }
                }

                // Contacts returned by the private query are removed here. The private and deleted
                // dates advance only when their result is non-empty, so an empty result repeats
                // the same date next time.
                if (data.PrivateContacts != null && data.PrivateContacts.Contacts.Count() > 0)
                {
                    var lastSearchDatePrivate = data.PrivateContacts.LastSearch;
                    if (lastSearchDatePrivate != DateTime.MinValue)
                        this.lastSearchPrivate = lastSearchDatePrivate.AddSeconds(1);

                    foreach (var item in data.PrivateContacts.Contacts)
                    {
                        try
                        {
                            var contact = this.contacts.SingleOrDefault(c => c.PersonId == item.PersonId);
                            if (contact != null)
                            {
                                this.contacts.Remove(contact);
                            }
                        }
                        catch { }
                    }
                }

                if (data.DeletedContacts != null && data.DeletedContacts.Contacts.Count() > 0)
                {
                    var lastSearchDateDeleted = data.DeletedContacts.LastSearch;
                    if (lastSearchDateDeleted != DateTime.MinValue)
                        this.lastSearchDeleted = lastSearchDateDeleted.AddSeconds(1);

                    foreach (var item in data.DeletedContacts.Contacts)
                    {
                        try
                        {
                            var contact = this.contacts.SingleOrDefault(c => c.PersonId == item.PersonId);
                            if (contact != null)
                            {
                                this.contacts.Remove(contact);
                            }
                        }
                        catch { }
                    }
                }
            }

            // Restarting only when active is what ends polling after Deactive or Stop.
            if (active)
            {
                dispatcherTimer.Start();
            }
        }
    }
}
