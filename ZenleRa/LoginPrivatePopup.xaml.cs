/*
 * Shows a modal dialog that either logs the user into private mode or first creates a private
 * password. The constructor probes Connection.PrivateLogon, and if that call throws, it reveals
 * the create-password fields. ValidateFields then reads gridUnderstand's visibility to choose
 * between the create path and the plain login path. A login click validates the fields,
 * authenticates with the typed password, sets SystemSession.Instance.PrivateMode on success and
 * reports the outcome through PrivateModeEnabled before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Connection = GallaVia.RenviNix.Connection;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for LoginPrivatePopup.xaml
    /// </summary>
    public partial class LoginPrivatePopup : Window
    {

        /// <summary>
        /// Backing delegate for the PrivateModeEnabled event; it stays null until a handler
        /// subscribes, so every raise checks it first.
        /// </summary>
        private PrivateModeEnable privateModeEnabled = null;

        /// <summary>
        /// Construtor da janela do logon privado, caso não tenha nenhuma 
        /// senha cadastrada o usuario e obrigado a entrar com uma nova senha
        /// e confirmar a senha.
        /// </summary>
        public LoginPrivatePopup()
        {
            InitializeComponent();


            // Only an exception from this probe changes the layout; a normal return, whatever its
            // value, keeps the plain login fields.
            try
            {
                Connection.PrivateLogon.Authenticate(SystemSession.Instance.User.SecurityData, "WindowsTest");

            }
            catch
            {
                // The visibility set here is the flag ValidateFields later reads to pick the
                // create path.
                gridWarning.Visibility = System.Windows.Visibility.Visible;
                gridUnderstand.Visibility = System.Windows.Visibility.Visible;
                linkForgotPassword.Visibility = System.Windows.Visibility.Hidden;
            }

        }

        // Faz uma validação simples dos campos
        private void ValidateFields()
        {
            // In create mode, validation also creates the password, so a passing call leaves a
            // password that buttonLogin_Click then authenticates against. The checks throw at the
            // first failure, so a blank question is reported even when the answer is blank too.
            if (gridUnderstand.Visibility == System.Windows.Visibility.Visible)
            {
                if (string.IsNullOrWhiteSpace(passwordBoxSenha.Password) || passwordBoxSenha.Password != passwordBoxConfirm.Password)
                    throw new ArgumentException(Globalization.ErrorMessages.loginPrivate_Password);
                if (string.IsNullOrWhiteSpace(textBoxQuestion.Text))
                    throw new ArgumentException(Globalization.ErrorMessages.loginPrivate_Question);
                if (string.IsNullOrWhiteSpace(textBoxAnswer.Text))
                    throw new ArgumentException(Globalization.ErrorMessages.loginPrivate_Answer);
                if (checkBoxUndestand.IsChecked.Value == false)
                {
                    throw new ArgumentException(Globalization.ErrorMessages.loginPrivate_Understand);
                }

                var result = false;
                // Any failure while creating the password, or a refusal, becomes
                // InvalidOperationException, which the caller shows as the create-password message.
                try
                {
                    result = Connection.CreatePrivatePassword.Create(SystemSession.Instance.User.SecurityData, passwordBoxSenha.Password, textBoxQuestion.Text, textBoxAnswer.Text);
                }
                catch
                {
                    throw new InvalidOperationException();
                }
                if (!result)
                    throw new InvalidOperationException();

            }
            else
            {
                if (string.IsNullOrWhiteSpace(passwordBoxSenha.Password))
                {
                    throw new ArgumentException("A senha informada não pode estar vazia.");
                }
            }
        }

        /// <summary>
        /// Makes Show modal, so the caller waits until the dialog closes.
        /// </summary>
        public void Show()
        {
            this.ShowDialog();
        }

        public event PrivateModeEnable PrivateModeEnabled
        {
            add
            {
                this.privateModeEnabled += value;
            }
            remove
            {
                this.privateModeEnabled -= value;
            }

        }


        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidateFields();

                bool result = false;
                // The fields are cleared only on success; on a false result the event still fires
                // with false and the window still closes.
                if (Connection.PrivateLogon.Authenticate(SystemSession.Instance.User.SecurityData, passwordBoxSenha.Password))
                {
                    passwordBoxSenha.Password = string.Empty;
                    passwordBoxConfirm.Password = string.Empty;
                    SystemSession.Instance.PrivateMode = true;
                    result = true;
                }

                if (this.privateModeEnabled != null)
                {
                    this.privateModeEnabled(result);
                }

                this.Close();
            }
            catch (ArgumentException exArgument)
            {
                // Validation failures leave the window open so the user can correct the fields.
                MessageBox.Show(exArgument.Message, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show(Globalization.ErrorMessages.loginPrivate_CreatePassword, "Ooops", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                // Any other failure, including one from Authenticate, reports false and closes the
                // window.
                if (this.privateModeEnabled != null)
                {
                    this.privateModeEnabled(false);
                }
                this.Close();
            }
        }

        private void hyperlinkForgot_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://accounts.example/forgot.php"));
            e.Handled = true;
        }
    }
}
