/*
 * Searches users by name as the user types, waiting two seconds before each automatic search. Each
 * key release stops the timer; with at least three characters it either searches at once on Enter
 * or restarts the timer, so only the last key in a burst triggers a search. SearchUserByName shows
 * the results without the current user, or shows the no-results label when there are none or the
 * search fails.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;

namespace ZenleRa
{
	public partial class SearchUser : UserControl
	{
		DispatcherTimer dispatcherTimer;

		private SystemSession session
		{
			get { return SystemSession.Instance; }
		}

		public SearchUser()
		{
			this.InitializeComponent();

			this.dispatcherTimer = new DispatcherTimer();
			this.dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
			this.dispatcherTimer.Tick += new System.EventHandler(this.dispatcherTimer_Tick);
		}

		private void SearchUserByName()
		{
			this.labelNoResults.Visibility = Visibility.Collapsed;
			// Stopping the timer here makes each timer start fire at most one search.
			this.dispatcherTimer.Stop();

			var list = new System.Collections.Generic.List<User>();

			try
			{
				this.labelNoResults.Visibility = Visibility.Collapsed;
				this.listViewUsers.Visibility = Visibility.Visible;

				var users = GallaVia.RenviNix.Connection.SearchUser.Search(SystemSession.Instance.User.SecurityData, this.textBoxUsername.Text);
				list = users.Cast<User>().ToList();

				// The signed-in user never appears in their own search results.
				list.RemoveAll(u => u.SecurityData.PersonId == SystemSession.Instance.User.SecurityData.PersonId);
				this.listViewUsers.ItemsSource = list;
			}
			catch
			{
			}
			finally
			{
				// An exception from the service call leaves list empty, so a failed search shows
				// the same no-results state as an empty one.
				if (list.Count == 0)
				{
					this.listViewUsers.ItemsSource = null;
					this.listViewUsers.Visibility = Visibility.Collapsed;
					this.labelNoResults.Visibility = Visibility.Visible;
				}
			}
		}

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			this.SearchUserByName();
		}

		private void textBoxUsername_KeyUp(object sender, KeyEventArgs e)
		{
			this.dispatcherTimer.Stop();

			if (this.textBoxUsername.Text.Length >= 3)
			{
				if (e.Key == Key.Return)
				{
					SearchUserByName();
				}
				else
				{
					this.dispatcherTimer.Start();
				}
			}
			else
			{
				// With fewer than three characters, earlier results are cleared, but only when
				// some are shown.
				if (this.listViewUsers.ItemsSource != null)
				{
					this.listViewUsers.ItemsSource = null;
					this.listViewUsers.Visibility = Visibility.Collapsed;
					this.labelNoResults.Visibility = Visibility.Visible;
				}
			}
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.dispatcherTimer.Stop();
			this.Visibility = Visibility.Collapsed;
			this.listViewUsers.ItemsSource = null;
			this.listViewUsers.Visibility = Visibility.Collapsed;
			this.textBoxUsername.Text = string.Empty;
			this.labelNoResults.Visibility = Visibility.Visible;
			this.Visibility = Visibility.Collapsed;
		}
	}
}
