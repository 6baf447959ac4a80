/*
 * Shows a RecentMessagesManager's recent conversations and turns user actions on them into events.
 * Assigning Manager deactivates and unhooks the previous manager, binds the list to the new one's
 * Recents collection, activates it and refreshes which of the empty and data grids is visible.
 * Selecting a row outside edit mode makes sure the session holds a MessagesManager for that
 * person, private or not to match the manager, and then raises SelectionChanged. In edit mode, a
 * selected row can be deleted, which removes the chat on the server and from the list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;
using ZenleRa.Globalization;

namespace ZenleRa
{
	public partial class RecentMessagesUserControl : UserControl
	{
		bool editMode;

		RecentMessagesManager manager;
		private BackgroundWorker backgroundWorker;
		DispatcherTimer dispatcherTimer;

		private SystemSession session
		{
			get { return SystemSession.Instance; }
		}

		/// <summary>
		/// Every change clears the selection, so a row picked in one mode never carries into the
		/// other. It also swaps the Edit button for the Cancel and Delete buttons.
		/// </summary>
		private bool EditMode
		{
			get
			{
				return this.editMode;
			}
			set
			{
				this.editMode = value;

				this.listViewRecents.SelectedItem = null;
				this.buttonEdit.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
				this.buttonCancelEdit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				this.buttonDelete.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public event RecentMessegeSelectionChanged SelectionChanged;
		public event EventHandler NewMessageRequested;

		public RecentMessagesUserControl()
		{
			this.InitializeComponent();
			// Shows the newest conversation first. The sort is applied to the view, so the bound
			// collection's own order is unchanged.
			this.listViewRecents.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("SentDateLastMessage", ListSortDirection.Descending));
		}

		public RecentMessage SelectedItem
		{
			get
			{
				if (this.listViewRecents.SelectedItem != null)
				{
					return this.listViewRecents.SelectedItem as RecentMessage;
				}
				else return null;
			}
		}

		public RecentMessagesManager Manager
		{
			set
			{
				if (this.manager != null)
				{
					// The old manager stops polling and stops driving this control's grids before
					// the new one is bound.
					this.manager.Deactive();
					this.manager.Recents.Recents.CollectionChanged -= managerRecents_CollectionChanged;
				}

				this.manager = value;

				if (this.manager == null)
				{
					this.listViewRecents.ItemsSource = null;
				}
				else
				{
					// Reset before binding, so a newly assigned list always opens outside edit
					// mode with nothing selected.
					this.EditMode = false;

					this.listViewRecents.ItemsSource = this.manager.Recents.Recents;
					// The handler keeps the two grids in step with later adds and removes.
					this.manager.Recents.Recents.CollectionChanged += managerRecents_CollectionChanged;
					this.manager.Active();
				}

				// No manager or no recents shows the empty view.
				managerRecents_CollectionChanged(this, null);
			}
		}

		private void managerRecents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			try
			{
				if (this.manager == null || this.manager.Recents.Recents.Count == 0)
				{
					this.gridEmpty.Visibility = Visibility.Visible;
					this.gridHasData.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.gridEmpty.Visibility = Visibility.Collapsed;
					this.gridHasData.Visibility = Visibility.Visible;
				}
			}
			catch
			{
			}
		}

		private void buttonNew_Click(object sender, RoutedEventArgs e)
		{
			if (this.NewMessageRequested != null)
			{
				this.NewMessageRequested(this, null);
			}
		}

		private void buttonEdit_Click(object sender, RoutedEventArgs e)
		{
			this.EditMode = true;
		}

		private void buttonCancelEdit_Click(object sender, RoutedEventArgs e)
		{
			this.EditMode = false;
		}

		private void buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The default button is No, so pressing Enter does not delete.
				var result = System.Windows.MessageBox.Show(SelmeviaDictionary.confirm_DeleteChat, SelmeviaDictionary.confirm_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result == MessageBoxResult.Yes)
				{
					var recent = (this.listViewRecents.SelectedItem as RecentMessage);

					// The conversation's own MessagesManager, if the session has one, is
					// deactivated first so that it no longer restarts its poll timer.
					var messagesManagers = this.manager.IsPrivate ? this.session.PrivateContactMessages : this.session.ContactMessages;
					if (messagesManagers.ContainsKey(recent.PersonId))
					{
						messagesManagers[recent.PersonId].Deactive();
					}

					DeleteMessage.DeleteAll(this.session.User.SecurityData, recent.PersonId);

					this.manager.Recents.Remove(recent.PersonId);

					// Raising SelectionChanged with null tells listeners that no conversation is
					// selected any more.
					if (this.SelectionChanged != null) this.SelectionChanged(null);
				}
			}
			catch
			{
				// Any failure in the steps above ends here, including a missing selection. Steps
				// already done are not undone.
				System.Windows.MessageBox.Show(ErrorMessages.recents_Delete, "Ooops", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void listViewRecents_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// In edit mode, selecting a row only marks it for Delete.
			if (!this.EditMode)
			{
				if (e.AddedItems.Count > 0)
				{
					var item = (RecentMessage)e.AddedItems[0];

					//busca o gerenciador de mensagens, se não encontrar, cria um novo 
					if (this.manager.IsPrivate)
					{
						if (!this.session.PrivateContactMessages.ContainsKey(item.PersonId))
						{
							// The manager is created but not activated here. Listeners receiving
							// SelectionChanged find it in the session dictionary by PersonId.
							this.session.PrivateContactMessages.Add(item.PersonId, new MessagesManager(this.session.User.SecurityData, item.PersonId, true));
						}
					}
					else
					{
						if (!this.session.ContactMessages.ContainsKey(item.PersonId))
						{
							this.session.ContactMessages.Add(item.PersonId, new MessagesManager(this.session.User.SecurityData, item.PersonId, false));
						}
					}

					if (this.SelectionChanged != null && item != null) this.SelectionChanged(item);
				}
			}
		}

		private void buttonAddFirstContact_Click(object sender, RoutedEventArgs e)
		{
			if (this.NewMessageRequested != null)
			{
				this.NewMessageRequested(this, null);
			}
		}
	}
}
