namespace ZenleRa
{
    /// <summary>
    /// Lógica interna para Chat.xaml
    /// </summary>
    public partial class Chat
    {
        public static readonly System.Windows.DependencyProperty RecentProperty = System.Windows.DependencyProperty.Register("Recent", typeof(GallaVia.RenviNix.Model.RecentMessage), typeof(Chat), new System.Windows.PropertyMetadata(OnDependencyPropertyChanged));
        #region Constructor

        public Chat()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        public GallaVia.RenviNix.Model.RecentMessage Recent
        {
            get { return (GallaVia.RenviNix.Model.RecentMessage)this.GetValue(Chat.RecentProperty); }
            set { this.SetValue(Chat.RecentProperty, value); }
        }

        #endregion Properties

        #region Methods

        private static void OnDependencyPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (sender as Chat).DependencyPropertyChanged(e);
        }

        private void DependencyPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name.Equals("Recent") && this.Recent != null)
            {
                this.textBlockName.Text = this.Recent.Name;
                this.textBlockSentDate.Text = this.Recent.SentDateLastMessage.ToShortDateString();
                this.textBlockMessage.Text = this.Recent.LastMessage;

                if (this.Recent.TotalMessagesNotRead == 0)
                {
                    this.badgeQuantityOfNew.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.badgeQuantityOfNew.Quantity = this.Recent.TotalMessagesNotRead;
                    this.badgeQuantityOfNew.Visibility = System.Windows.Visibility.Visible;
                }
                
                System.Uri uriImageSource;

                if (!System.Uri.TryCreate(this.Recent.ImageUrl, System.UriKind.Absolute, out uriImageSource))
                {
                    uriImageSource = new System.Uri("pack://application:,,,/ZenleRa;component/Images/photoframe.png", System.UriKind.Absolute);
                }

                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = uriImageSource;
                bitmapImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile;
                bitmapImage.EndInit();

                this.imageContact.Source = bitmapImage;

                this.buttonAdd.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonBlock.Visibility = System.Windows.Visibility.Collapsed;

                if (!this.Recent.IsContact)
                {
                    this.buttonAdd.Visibility = System.Windows.Visibility.Visible;
                    this.buttonBlock.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void buttonAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GallaVia.RenviNix.Connection.AddContact.Create(SystemSession.Instance.User.SecurityData, this.Recent.UserName, GallaVia.RenviNix.Model.ContactType.Normal);

                this.buttonAdd.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show(ZenleRa.Globalization.ErrorMessages.searchUser_AddContact, "Ooops", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        private void buttonBlock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GallaVia.RenviNix.Connection.AddContact.Create(SystemSession.Instance.User.SecurityData, this.Recent.UserName, GallaVia.RenviNix.Model.ContactType.Normal, null, true);
                GallaVia.RenviNix.Connection.EditContact.Edit(SystemSession.Instance.User.SecurityData, this.Recent.PersonId, 0, null, null, true);

                this.buttonAdd.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Não foi possível bloquear o contato.\nTente novamente.", "Ooops", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        #endregion Methods
    }
}
