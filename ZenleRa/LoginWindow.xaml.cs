/*
 * Starts the application from a saved session or from a login form. The constructor reads the
 * session from a binary XML file in the application directory. When a session is restored, it
 * opens the SelmeviaWindow and closes this one at once; otherwise the form stays open with a fresh
 * device id. Login authenticates the typed credentials with that id and fills the shared
 * SystemSession. It saves the session when automatic login is checked and then opens the
 * SelmeviaWindow.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private SystemSession session;
        private readonly string configurationPath;
        private readonly String deviceUid;

        public LoginWindow()
        {
            InitializeComponent();

            try
            {
                // The base directory is substituted into the format held by
                // SystemSession.CONFIGURATION_FILE_NAME.
                configurationPath = String.Format(SystemSession.CONFIGURATION_FILE_NAME, AppDomain.CurrentDomain.BaseDirectory);
                using (Stream s = File.Open(configurationPath, FileMode.Open))
                {
                    s.Position = 0;
                    DataContractSerializer serializer = new DataContractSerializer(typeof(SystemSession));
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(s, new XmlDictionaryReaderQuotas());
                    session = SystemSession.Instantiate((SystemSession)serializer.ReadObject(reader));
                }

                // Publishes the restored session in the AppDomain under the key "session", where
                // GetData can read it.
                AppDomain.CurrentDomain.SetData("session", this.session);

                if (this.session != null)
                {
                    OpenSelmeviaWindow();
                }
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this catch must come first; a
                // missing file yields a new device id without any message.
                deviceUid = Guid.NewGuid().ToString();
            }
            catch (Exception ex) when (ex is IOException || ex is SerializationException)
            {
                // A file that exists but cannot be read or deserialized also gets a new device id,
                // plus a warning; any other exception leaves the constructor.
                deviceUid = Guid.NewGuid().ToString();
                MessageBox.Show(ZenleRa.Globalization.ErrorMessages.login_ReadConfig, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Login()
        {
            try
            {
                // Authenticate runs before the session is touched, so a rejected login leaves
                // SystemSession.Instance unchanged and the window open with a warning.
                GallaVia.RenviNix.Model.User user = new GallaVia.RenviNix.Model.User(GallaVia.RenviNix.Connection.Logon.Authenticate(textBoxUsuario.Text, passwordBoxSenha.Password, deviceUid));

                user.UserName = textBoxUsuario.Text;
                user.Password = passwordBoxSenha.Password;

                this.session = SystemSession.Instance;
                this.session.User = user;
                this.session.DeviceUid = deviceUid;
                this.session.AutomaticLogin = checkBoxAutoLogin.IsChecked.Value;

                // The profile is fetched after the user is stored in the session; if it fails, the
                // general warning is shown and the window stays open.
                GallaVia.RenviNix.Connection.GetUserProfile.Get(user);

                if (checkBoxAutoLogin.IsChecked.Value)
                {
                    // Saving only when automatic login is checked is what lets the constructor
                    // restore the session on the next start.
                    this.session.Serialize();
                }

                OpenSelmeviaWindow();
            }
            catch (GallaVia.RenviNix.Exceptions.AuthenticationException)
            {
                MessageBox.Show(ZenleRa.Globalization.ErrorMessages.login_Authenticate, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception )
            {
                MessageBox.Show(ZenleRa.Globalization.ErrorMessages.login_OtherProblem, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OpenSelmeviaWindow()
        {
            try
            {
                // The new window is shown before this one closes, so a window stays open
                // throughout; on failure the exception message appears and this window remains.
                SelmeviaWindow selmeviaWindow = new SelmeviaWindow();
                selmeviaWindow.Show();
                this.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void textBoxUsuario_GotFocus(object sender, RoutedEventArgs e)
        {
            // The fixed text is cleared on focus and written back on losing focus when the box is
            // empty or whitespace.
            if (this.textBoxUsuario.Text == "h@")
                this.textBoxUsuario.Text = String.Empty;
        }

        private void textBoxUsuario_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(this.textBoxUsuario.Text))
            {
                this.textBoxUsuario.Text = "h@";
            }
        }

        private void hyperlinkSignUp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://api.service.example/iphone/signup.php?device_uid=pc"));
            // Marks the click handled so the event does not route further once the link is opened.
            e.Handled = true;
        }

        private void hyperlinkForgot_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://api.service.example/forgot.php"));
            e.Handled = true;
        }

        private void passwordBoxSenha_KeyUp(object sender, KeyEventArgs e)
        {
            // Return in the password box logs in the same way as the button.
            if (e.Key == Key.Return)
            {
                Login();
            }
        }
    }
}
