/*
 * Lets the session user change their name, phone and picture, and saves the changes without
 * blocking the window. The constructor fills the form from the user in the SystemSession
 * singleton. Clicking the image lets the user choose a local picture, which is previewed and
 * remembered for the save. Saving runs EditProfile.Edit on a BackgroundWorker with values captured
 * on the UI thread, then reports the outcome and raises ProfileUpdated on success so the owner can
 * refresh its own view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GallaVia.RenviNix.Model;
using Microsoft.Win32;
using GallaVia.RenviNix.Connection;
using System.ComponentModel;

namespace ZenleRa
{
    /// <summary>
    /// Lógica de interacción para ProfilePopup.xaml
    /// </summary>
    public partial class ProfilePopup : Window
    {             
        public ProfilePopup()
        {
            InitializeComponent();

            // The fields are filled from the current session user.
            SetImageUser(User.ImageUrl);
            textBlockName.Text = User.Name;
            textBoxName.Text = textBlockName.Text;
            textBoxPhone.Text = User.CellNumber;
        }

        /// <summary>
        /// Stays null until the user picks a picture, and is sent as the image URL on save.
        /// </summary>
        string pictureFileName;

        /// <summary>
        /// Carries the form values into DoWork, so the worker thread never has to read the WPF
        /// controls.
        /// </summary>
        class SaveArguments
        {    
            public User User { get; set; }
            public string ImageUrl { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
        }

        /// <summary>
        /// Raised only after a save that finished without error; SelmeviaWindow uses it to reload
        /// the profile image.
        /// </summary>
        public event EventHandler ProfileUpdated;
    
        /// <summary>
        /// Reads the singleton on every access, so it reflects the session user at the time of the
        /// call.
        /// </summary>
        public User User { get { return SystemSession.Instance.User; } }        
        
        /// <summary>
        /// A chosen local path such as C:\pics\me.jpg parses as an absolute file URI and is shown
        /// directly. A null or relative value fails TryCreate and falls back to the packaged photo
        /// frame resource. Properties are set between BeginInit and EndInit because a BitmapImage
        /// only accepts them there.
        /// </summary>
        void SetImageUser(string imageUrl)
        {
            Uri imageUri;
            if (!Uri.TryCreate(imageUrl, UriKind.Absolute, out imageUri))
            {
                imageUri = new Uri("/ZenleRa;component/Images/photoframe.png", UriKind.Relative);
            }

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.Default;
            image.UriSource = imageUri;
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.EndInit();
            imageUser.Source = image;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // The overlay stays visible until the completion handler hides it on both the success
            // and failure paths.
            gridSendingData.Visibility = System.Windows.Visibility.Visible;

            BackgroundWorker backgroundWorkerSaveProfile = new BackgroundWorker();
            backgroundWorkerSaveProfile.DoWork += new DoWorkEventHandler((s, ea) =>
            {
                try
                {
                    SaveArguments args = ea.Argument as SaveArguments;
                    EditProfile.Edit(args.User, args.ImageUrl, args.Name, args.Phone);
                }
                catch (Exception)
                {
                    // The rethrown exception reaches RunWorkerCompleted as ev.Error instead of
                    // crashing the worker thread.
                    throw;
                }
            });

            backgroundWorkerSaveProfile.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, ev) =>
            {
                try
                {
                    // Any worker error is turned into a local exception, so success and failure
                    // each go through exactly one branch.
                    if (ev.Error != null) throw new Exception();
                    if (ProfileUpdated != null)
                    {
                        ProfileUpdated(this, EventArgs.Empty);
                    }
                    gridSendingData.Visibility = Visibility.Collapsed;
                    MessageBox.Show(Globalization.SelmeviaDictionary.profile_Saved, "GallaVia", MessageBoxButton.OK, MessageBoxImage.Information);                    
                }
                catch (Exception)
                {
                    gridSendingData.Visibility = Visibility.Collapsed;
                    MessageBox.Show(Globalization.ErrorMessages.profile_Save, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });

            // Built after both handlers are attached and just before RunWorkerAsync, reading the
            // controls on the UI thread.
            SaveArguments arguments = new SaveArguments();
            arguments.User = User;
            arguments.ImageUrl = pictureFileName;
            arguments.Name = textBoxName.Text;
            arguments.Phone = textBoxPhone.Text;
            backgroundWorkerSaveProfile.RunWorkerAsync(arguments);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void imageContact_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Pictures|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
            if (dlg.ShowDialog() == true)
            {
                // Only a confirmed dialog changes the stored path, so cancelling keeps the
                // previous choice.
                pictureFileName = dlg.FileName;
                SetImageUser(pictureFileName);
            }
        }
    }
}
