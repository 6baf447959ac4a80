/*
 * Keeps one conversation's message list in step with the server by polling. Active starts a cycle
 * in which Manage stops the timer, drops any typing notice and runs the background worker. The
 * worker fetches messages newer than lastSearchMessages and, for non-private chats, deletions
 * newer than lastSearchDeletedMessages. The completion handler merges both into the shared
 * collection and, while active, restarts the seven-second timer, whose tick calls Manage again.
 * Deactive and Stop end the cycle by clearing active, so the next completion leaves the timer off.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Input;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;

namespace ZenleRa
{
	[DataContract]
	public class MessagesManager
	{
		ulong personId;
		bool active;
		bool isPrivate;
		/// <summary>
		/// Only UI-thread code changes this collection: Manage, Deactive, Stop, AddSentMessage and
		/// the completion handler. The worker thread only reads personId, isPrivate and the search
		/// times.
		/// </summary>
		ObservableCollection<Message> messages;
		DispatcherTimer dispatcherTimer;
		BackgroundWorker worker;

		/// <summary>
		/// Lower bound for the next message query; it starts at MinValue and is replaced only when
		/// a poll reports a search time other than MinValue.
		/// </summary>
		[DataMember]
		private DateTime lastSearchMessages;

		[DataMember]
		private DateTime lastSearchDeletedMessages;

		public MessagesManager(Security security, ulong personId, bool isPrivate)
		{
			this.personId = personId;
			this.isPrivate = isPrivate;

			this.active = true;
			this.messages = new ObservableCollection<Message>();
			this.lastSearchMessages = DateTime.MinValue;
			this.lastSearchDeletedMessages = DateTime.MinValue;

			this.CreateBackgroundWorker();
		}

		[DataMember]
		public ulong PersonId
		{
			get
			{
				return this.personId;
			}
			set
			{
				this.personId = value;
			}
		}

		[DataMember]
		public ObservableCollection<Message> Messages
		{
			get
			{
				return this.messages;
			}
			set
			{
				this.messages = value;
			}
		}

		public bool IsActive
		{
			get
			{
				return this.active;
			}
		}

		private void CreateBackgroundWorker()
		{
			this.worker = new BackgroundWorker();
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

			this.dispatcherTimer = new DispatcherTimer();
			// The wait runs from the end of one poll to the start of the next, because the timer
			// is restarted only after a poll completes.
			this.dispatcherTimer.Interval = new TimeSpan(0, 0, 7);
			this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
		}

		private void Manage()
		{
			// Stopping first means no tick fires while the worker runs. The typing notice is
			// removed before each poll, so afterwards one shows only if the server reports it
			// again. If the worker is busy, nothing starts.
			this.dispatcherTimer.Stop();
			if (!this.worker.IsBusy)
			{
				if (this.messages.Count() > 0)
				{
					Message message = this.messages.DefaultIfEmpty(null).SingleOrDefault(m => m.UserIsTyping);

					if (message != null)
					{
						this.messages.Remove(message);
					}
				}

				this.worker.RunWorkerAsync();
			}
		}

		public void Active()
		{
			// worker and timer are not data members, and DataContractSerializer does not run
			// constructors, so a deserialized manager creates them here before polling.
			if (this.worker == null)
			{
				this.CreateBackgroundWorker();
			}

			this.active = true;
			this.Manage();
		}

		public void Deactive()
		{
			// Only a typing notice in the last position is removed. The timer is not stopped, so
			// one more poll can still run; its completion sees active false and does not restart
			// the timer.
			if (this.messages.Count > 0 && this.messages.Last().UserIsTyping)
			{
				this.messages.Remove(this.messages.Last());
			}

			this.active = false;
		}

		public void Stop()
		{
			try
			{
				this.dispatcherTimer.Stop();
				// active is cleared before the cancel request so that the completion handler does
				// not start the timer again.
				this.active = false;
				this.worker.CancelAsync();

				if (this.messages.Count > 0 && this.messages.Last().UserIsTyping)
				{
					this.messages.Remove(this.messages.Last());
				}
			}
			catch { }
		}

		public void AddSentMessage(Message message)
		{
			if (this.worker == null)
			{
				this.CreateBackgroundWorker();
			}

			this.Messages.Add(message);
		}

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			// While a poll is still running, the tick leaves the timer on and simply waits for the
			// next tick. InvalidateRequerySuggested makes WPF re-check command CanExecute on every
			// tick.
			if (!this.worker.IsBusy)
			{
				this.dispatcherTimer.Stop();
				this.Manage();
			}

			System.Windows.Input.CommandManager.InvalidateRequerySuggested();
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				var result = new MessagesResultInfo();
				// Both requests run on the worker thread, and any exception they throw reaches the
				// completion handler as e.Error.
				result.Messages = ListMessages.List(SystemSession.Instance.User.SecurityData, this.personId, this.lastSearchMessages, this.isPrivate);
				if (!this.isPrivate)
					result.DeletedMessages = ListMessagesSyncronize.List(SystemSession.Instance.User.SecurityData, this.personId, this.lastSearchDeletedMessages);

				e.Result = result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public event MessageCollectionChange CollectionChanged;

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bool invoke = false;
			if (e.Error == null && !e.Cancelled)
			{
				var result = (e.Result as MessagesResultInfo);

				// NOVAS MENSSAGENS
				if (result.Messages != null)
				{
					// A reported time T moves the next query's bound to T plus one second;
					// MinValue keeps the old bound.
					var time = result.Messages.LastSearch;
					if(time != DateTime.MinValue)
						this.lastSearchMessages = time.AddSeconds(1);

					// A null collection is replaced by the batch as is, skipping the typing-date
					// and id merge below.
					if (this.messages == null)
					{
						this.messages = new ObservableCollection<Message>(result.Messages.Messages);
					}
					else
					{
						foreach (var item in result.Messages.Messages)
						{
							if (item.UserIsTyping)
							{
								// A typing notice takes the date of the current last message, so
								// it sorts at the end, or the current time when there is none.
								item.CreatedDate = this.messages.Count > 0 ? this.messages.Last().CreatedDate : DateTime.Now;
							}

							// An item whose id is already listed replaces the old entry at the
							// same index; any other item is appended at the end.
							var message = this.messages.SingleOrDefault(m => m.Id == item.Id);

							if (message != null)
							{
								this.messages[this.messages.IndexOf(message)] = item;
							}
							else
							{
								this.messages.Add(item);
							}
						}
					}

					// Se existem novas mensagens, deve atualizar a UI
					invoke = result.Messages.Messages.Count() > 0;
				}

				// Deletions and their search time are used only when at least one deleted message
				// came back. Ids not in the list are ignored.
				if (result.DeletedMessages != null && result.DeletedMessages.Messages.Count() > 0)
				{
					var time = result.DeletedMessages.LastSearch;
					if (time != DateTime.MinValue)
						this.lastSearchDeletedMessages = time.AddSeconds(1);

					foreach (var item in result.DeletedMessages.Messages)
					{
						var message = this.messages.SingleOrDefault(m => m.Id == item.Id);

						if (message != null)
						{
							this.messages.Remove(message);
						}
					}
				}
			}

			// An error or cancellation also reaches this point, so polling continues while active
			// even after a failed request.
			if (active)
			{
				this.dispatcherTimer.Start();
				
				// Se não fizer essa verificação, a tela fica atualizando
				// a cada 7 seg
				if (CollectionChanged != null && invoke)
				{
					CollectionChanged();
				}
			}
		}
	}
}
