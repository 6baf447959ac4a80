/*
 * Window that previews a file from a URL in an embedded browser and lets the user save a copy to
 * disk. The constructor loads the preview only for an absolute URL and otherwise hides the save
 * button, so saving can only start once url is set. Saving asks for a target path, then downloads
 * on a BackgroundWorker thread while a progress indicator is visible. The completion handler runs
 * back on the UI thread and either shows the saved path or an error message.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using GallaVia.RenviNix;
using GallaVia.RenviNix.Connection;
using ZenleRa.Globalization;
using ZenleRa.Utilitys;
using GallaVia.RenviNix.Model;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for FilePopup.xaml
    /// </summary>
    public partial class FilePopup : Window
    {
        /// <summary>
        /// Stays null unless the constructor's URL parses as absolute.
        /// </summary>
        private string url;
        private string fileExtension;
        private FileContentType fileContent;

        public FilePopup(String fileUrl, FileContentType fileContent)
        {
            InitializeComponent();
            Uri uri;
            if (Uri.TryCreate(fileUrl, UriKind.Absolute, out uri))
            {
                this.url = fileUrl;
                this.webBrowserFile.Source = uri;
            }
            else
            {
                buttonSave.Visibility = System.Windows.Visibility.Hidden;
            }
            
            fileExtension = GetExtensionInUrl.GetExtension(fileUrl);
            this.fileContent = fileContent;
        }



        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // Builds a single filter entry from the content type's name and the URL's extension;
            // for a type named Image and extension png it reads Image|*.png.
            dlg.Filter = String.Format("{0}|*.{1}", fileContent.ToString(), fileExtension );
            dlg.Title = SelmeviaDictionary.file_DownloadTitle;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                fileDownloadProgress.Visibility = System.Windows.Visibility.Visible;
                BackgroundWorker downloadWorker = new BackgroundWorker();
                downloadWorker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs ea) =>
                {
                    try
                    {
                        DownloadArguments da = ea.Argument as DownloadArguments;
                        FileDownloader.Download(da.FileUrl, da.FileName);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                });
                // An exception rethrown in DoWork arrives here as ev.Error; throwing again jumps
                // to the catch, which hides the progress indicator and reports the failure.
                downloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs ev) =>
                {
                    try
                    {
                        if (ev.Error != null) throw new Exception();
                        textBoxSavedFileName.Text = dlg.FileName;
                        fileDownloadProgress.Visibility = System.Windows.Visibility.Hidden;
                    }
                    catch (Exception)
                    {
                        fileDownloadProgress.Visibility = System.Windows.Visibility.Hidden;
                        MessageBox.Show(ErrorMessages.fileDownload_Downloading, "Ooops", MessageBoxButton.OK, MessageBoxImage.Exclamation); 
                    }
                    
                });

                // The URL and target path reach the worker as its argument and are read back in
                // DoWork through ea.Argument.
                DownloadArguments arguments = new DownloadArguments();
                arguments.FileName = dlg.FileName;
                arguments.FileUrl = url;
                downloadWorker.RunWorkerAsync(arguments);
            }
        }

        private class DownloadArguments{
            public String FileUrl;
            public String FileName;
        }
    }
}
