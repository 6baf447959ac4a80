namespace ZenleRa
{
    #region Usings

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Input;
    using Microsoft.Win32;
    using ZenleRa.Globalization;
    using GallaVia.RenviNix.Connection;
    using ZenleRa.Utilitys;
    using GallaVia.RenviNix.Model;
    using System.ComponentModel;

    #endregion

    /// <summary>
    /// Globo de dialogo
    /// </summary>
    public partial class BallonTalk
    {
        #region Propiedades de dependencia

        /// <summary>
        /// Mensaje del globo
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(BallonTalk), new PropertyMetadata(OnDependencyPropertyChanged));
        /// <summary>
        /// Propietario del mensaje
        /// </summary>
        public static readonly DependencyProperty IdPersonFromProperty = DependencyProperty.Register("IdPersonFrom", typeof(UInt64), typeof(BallonTalk), new PropertyMetadata(OnDependencyPropertyChanged));
        /// <summary>
        /// Usuario está escribiendo
        /// </summary>
        public static readonly DependencyProperty UserIsTypingProperty = DependencyProperty.Register("UserIsTyping", typeof(bool), typeof(BallonTalk), new PropertyMetadata(OnDependencyPropertyChanged));
        /// <summary>
        /// fuente de la miniatura del archivo a mostrar
        /// </summary>
        public static readonly DependencyProperty FileThumbImageProperty = DependencyProperty.Register("FileThumbImage", typeof(string), typeof(BallonTalk), new PropertyMetadata(OnDependencyPropertyChanged));
        /// <summary>
        /// fuente del archivo a mostrar
        /// </summary>
        public static readonly DependencyProperty FileImageProperty = DependencyProperty.Register("FileImage", typeof(string), typeof(BallonTalk));
        /// <summary>
        /// Tipo del archivo a mostrar
        /// </summary>
        public static readonly DependencyProperty FileContentProperty = DependencyProperty.Register("FileContent", typeof(FileContentType), typeof(BallonTalk), new PropertyMetadata(OnDependencyPropertyChanged));

        #endregion
        #region Inicializadores

        /// <summary>
        /// Método de inicialización
        /// </summary>
        public BallonTalk()
        {
            this.InitializeComponent();
        }

        #endregion
        #region Propiedades publicas

        /// <summary>
        /// Mensaje del globo
        /// </summary>
        public string Message
        {
            get { return (string)this.GetValue(BallonTalk.MessageProperty); }
            set { this.SetValue(BallonTalk.MessageProperty, value); }
        }
        /// <summary>
        /// Propietario del mensaje
        /// </summary>
        public UInt64 IdPersonFrom
        {
            get { return (UInt64)this.GetValue(BallonTalk.IdPersonFromProperty); }
            set { this.SetValue(BallonTalk.IdPersonFromProperty, value); }
        }
        /// <summary>
        /// Usuario está escribiendo
        /// </summary>
        public bool UserIsTyping
        {
            get { return (bool)this.GetValue(BallonTalk.UserIsTypingProperty); }
            set { this.SetValue(BallonTalk.UserIsTypingProperty, value); }
        }
        /// <summary>
        /// Miniatura del archivo
        /// </summary>
        public string FileThumbImage
        {
            get { return (string)this.GetValue(BallonTalk.FileThumbImageProperty); }
            set { this.SetValue(BallonTalk.FileThumbImageProperty, value); }
        }
        /// <summary>
        /// Archivo 
        /// </summary>
        public string FileImage
        {
            // FileImage has no change callback, so setting it changes nothing on screen. It is
            // only read when view or download is clicked.
            get { return (string)this.GetValue(BallonTalk.FileImageProperty); }
            set { this.SetValue(BallonTalk.FileImageProperty, value); }
        }
        /// <summary>
        /// Tipo del contenido del archivo
        /// </summary>
        public FileContentType FileContent
        {
            get { return (FileContentType)this.GetValue(BallonTalk.FileContentProperty); }
            set { this.SetValue(BallonTalk.FileContentProperty, value); }
        }

        #endregion
        #region Métodos privados

        /// <summary>
        /// Manejador de cambios en la propiedad
        /// </summary>
        /// <param name="sender">Objeto que invoca el cambio</param>
        /// <param name="e">Argumentos del cambio</param>
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as BallonTalk).DependencyPropertyChanged(e);
        }
        /// <summary>
        /// Acciones a ejecutar cuando se cambia una propiedad
        /// </summary>
        /// <param name="e">Argumentos del cambio</param>
        private void DependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // One handler serves all properties. Each branch first resets its own elements and
            // then applies the new value, so a null or whitespace message leaves the text empty.
            if(e.Property.Name.Equals("Message")) {
                this.textBlockMessage.Text = string.Empty;
                var message = (string)e.NewValue;
                if(!string.IsNullOrWhiteSpace(message)) this.textBlockMessage.Text = message;
            }
            if (e.Property.Name.Equals("IdPersonFrom")) {
                this.pathSentByMe.Visibility = Visibility.Collapsed;
                this.pathSentByContact.Visibility = Visibility.Collapsed;
                // Zero means no sender, and both tails stay hidden.
                UInt64 idPersonFrom = (UInt64)e.NewValue;
                if (idPersonFrom != 0)
                    this.MessageFrom(idPersonFrom);
            }
            if (e.Property.Name.Equals("UserIsTyping"))
            {
                // The tail hidden here is shown again by UserTypingBallon. Setting false does not
                // undo its colours, font or dots.
                this.pathSentByContact.Visibility = Visibility.Collapsed;
                bool userIsTyping = (bool)e.NewValue;
                if (userIsTyping) this.UserTypingBallon();
            }
            if (e.Property.Name.Equals("FileThumbImage")) {
                this.fileImage.Visibility = Visibility.Collapsed;
                string fileThumb = (string)e.NewValue;
                if(!string.IsNullOrWhiteSpace(fileThumb)) {
                    var thumbSource = new BitmapImage();
                    thumbSource.BeginInit();
                    thumbSource.CacheOption = BitmapCacheOption.Default;
                    // Uri(string) accepts only an absolute URI. A relative or malformed value
                    // throws from inside this change callback.
                    thumbSource.UriSource = new Uri(fileThumb);
                    thumbSource.EndInit();
                    this.fileImage.Source = thumbSource;
                    // The thumbnail replaces the message text, and no branch here makes the text
                    // visible again. An empty thumbnail only hides the image.
                    this.textBlockMessage.Visibility = Visibility.Collapsed;
                    this.fileImage.Visibility = Visibility.Visible;
                }
            }
            if (e.Property.Name.Equals("FileContent")) {
                // Both buttons are hidden and then shown per type. YoutubeUrl gets view only, the
                // image types get view and download, and every other type gets download only.
                this.fileView.Visibility = Visibility.Collapsed;
                this.fileDownload.Visibility = Visibility.Collapsed;
                var fileTypeContent = (FileContentType)e.NewValue;
                if(CanViewFile(fileTypeContent)) {
                    this.fileView.Visibility = Visibility.Visible;
                }
                if(CanDownloadFile(fileTypeContent)) {
                    this.fileDownload.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Mensaje recibido
        /// </summary>
        /// <param name="idPersonFrom">Id de la persona que envía el mensaje</param>
        private void MessageFrom(UInt64 idPersonFrom) {
            // Messages from the session user get the right-hand tail and keep the default blue.
            // Any other sender gets the left tail in gray.
            if(idPersonFrom == SystemSession.Instance.User.SecurityData.PersonId) {
                this.pathSentByMe.Visibility = Visibility.Visible;
            } else {
                this.pathSentByContact.Visibility = Visibility.Visible;
                // The branch above only hides the tails, so these gray brushes stay if the sender
                // changes later.
                this.pathSentByContact.Stroke = Brushes.LightGray;
                this.pathSentByContact.Fill = Brushes.LightGray;
                this.borderBallon.Background = Brushes.LightGray;
            }
        }
        /// <summary>
        /// Mostrar que el usuario está escribiendo
        /// </summary>
        private void UserTypingBallon()
        {
            this.pathSentByContact.Visibility = Visibility.Visible;
            this.pathSentByContact.Stroke = Brushes.LightGray;
            this.pathSentByContact.Fill = Brushes.LightGray;
            this.borderBallon.BorderBrush = Brushes.LightGray;
            this.borderBallon.Background = Brushes.LightGray;
            this.textBlockMessage.Foreground = Brushes.DimGray;
            this.textBlockMessage.FontWeight = FontWeights.UltraBold;
            this.textBlockMessage.TextAlignment = TextAlignment.Center;
            // Five centered bold dots stand in for the message text while the contact types.
            this.textBlockMessage.Text = ".....";
        }
        /// <summary>
        /// Si se puede ver el archivo adjunto
        /// </summary>
        /// <param name="fileContent">Tipo del archivo adjunto</param>
        /// <returns>Si se puede o no</returns>
        private bool CanViewFile(FileContentType fileContent) {
            // A type missing from this list gets no view button.
            switch(fileContent) {
                case FileContentType.YoutubeUrl:
                case FileContentType.Image:
                case FileContentType.Image_Jpg:
                case FileContentType.Image_Png:
                case FileContentType.Image_Bmp:
                case FileContentType.Gif:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Si se puede descargar el archivo adjunto
        /// </summary>
        /// <param name="fileContent">Tipo del archivo adjunto</param>
        /// <returns>Si se puede o no</returns>
        private bool CanDownloadFile(FileContentType fileContent) {
            // Every type except YoutubeUrl can be saved to disk.
            switch(fileContent) {
                case FileContentType.YoutubeUrl:
                    return false;
                default:
                    return true;
            }
        }
        #endregion
        #region Eventos del control

        /// <summary>
        /// Cuando el ratón se mueve por encima de la imagen, se muestran las opciones de del archivo
        /// </summary>
        /// <param name="sender">Objeto que invoca el evento</param>
        /// <param name="e">Argumntos del evento</param>
        private void fileImage_PreviewMouseMove(object sender, MouseEventArgs e) {
            // The option buttons are shown while the pointer moves over the image.
            if(this.fileImage.IsMouseOver) {
                this.gridFileOptions.Visibility = Visibility.Visible;
            } else {
                this.gridFileOptions.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Ratón sale de la imagen
        /// </summary>
        /// <param name="sender">Objeto que invoca el evento</param>
        /// <param name="e">Argumentos del evento</param>
        private void fileImage_MouseLeave(object sender, MouseEventArgs e) {
            // The option buttons sit over the image in the same cell, so leaving the image for a
            // button must not hide them. They are collapsed only when the pointer is over neither.
            if(!this.fileImage.IsMouseOver && !this.gridFileOptions.IsMouseOver) {
                this.gridFileOptions.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Acciones que se invocan cuando se da click  sobre la ruta del archivo
        /// </summary>
        /// <param name="sender">Objeto que invoca el evento</param>
        /// <param name="e">Argumentos del evento</param>
        private void fileView_MouseUp(object sender, MouseButtonEventArgs e) {
            if(FileContent == FileContentType.YoutubeUrl) {
                // The suffix is joined with '&', so FileImage is expected to already carry a query
                // string.
                var fileEmbedded = string.Format("{0}&output=embed", FileImage);
                Uri embeddedUri;
                // Only absolute http or https addresses are passed to the shell. Anything else is
                // ignored, but the click is still marked handled.
                if(Uri.TryCreate(fileEmbedded, UriKind.Absolute, out embeddedUri)
                    && (embeddedUri.Scheme == Uri.UriSchemeHttp || embeddedUri.Scheme == Uri.UriSchemeHttps)) {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(embeddedUri.AbsoluteUri));
                }
                e.Handled = true;
            } else {
                var filePopup = new FilePopup(FileImage, FileContent);
                filePopup.Show();
            }
        }
        /// <summary>
        /// Pulsación del botón de descarga del archivo
        /// </summary>
        /// <param name="sender">Objeto que invoca el evento</param>
        /// <param name="e">Argumentos del evento</param>
        private void fileDownload_MouseUp(object sender, MouseButtonEventArgs e) {
            var sfd = new SaveFileDialog();
            // For Image_Png with extension "png" the filter reads "Image_Png|*.png". The format
            // adds the dot, so GetExtension is expected to return the extension without one.
            sfd.Filter = string.Format("{0}|*.{1}", FileContent.ToString(), GetExtensionInUrl.GetExtension(FileImage));
            sfd.Title = SelmeviaDictionary.file_DownloadTitle;
            bool? result = sfd.ShowDialog();
            // ShowDialog returns null or false on cancel, and nothing is downloaded then.
            if (result == true) {
                this.fileDownloadProgress.Visibility = System.Windows.Visibility.Visible;
                var downloadBw = new BackgroundWorker();
                //Descargando
                downloadBw.DoWork += (s, ea) => {
                    try {
                        var da = ea.Argument as DownloadArguments;
                        // An exception thrown by Download ends up in ev.Error of
                        // RunWorkerCompleted rather than reaching the caller.
                        FileDownloader.Download(da.FileUrl, da.FileName);
                    } catch(Exception) {
                        throw;
                    }
                };
                //Fin de la descarga
                downloadBw.RunWorkerCompleted += (s, ev) => {
                    try {
                        if(ev.Error != null) throw new Exception();
                        this.fileDownloadProgress.Visibility = Visibility.Collapsed;
                    } catch(Exception) {
                        this.fileDownloadProgress.Visibility = Visibility.Collapsed;
                        MessageBox.Show(ErrorMessages.fileDownload_Downloading, "Ooops", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                };
                // The path and URL are packed here on the UI thread because DoWork runs on a
                // worker thread, where reading a dependency property such as FileImage would
                // throw.
                var downloadArguments = new DownloadArguments();
                downloadArguments.FileName = sfd.FileName;               
                downloadArguments.FileUrl = FileImage;              
                downloadBw.RunWorkerAsync(downloadArguments);
            }
        }

        /// <summary>
        /// Argumtnos para descargar
        /// </summary>
        private class DownloadArguments
        {
            public string FileUrl;
            public string FileName;
        }
        #endregion
    }
}
