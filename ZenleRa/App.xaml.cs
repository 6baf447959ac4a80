using System.Threading;
using System.Windows;
using ZenleRa.Globalization;

namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Formatting follows the UI culture, and SelmeviaDictionary looks up its texts in that same
        /// culture.
        /// </summary>
        public App()
        {
            // Alocate the current windows ui culture in the threads
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            SelmeviaDictionary.Culture = Thread.CurrentThread.CurrentUICulture;
        }
    }
}
