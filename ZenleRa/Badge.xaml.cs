using System.Windows;
using System.Windows.Controls;

namespace ZenleRa
{
    /// <summary>
    /// Lógica de interacción para Badge.xaml
    /// </summary>
    public partial class Badge : UserControl
    {
        public Badge()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; the caller hides the badge instead of showing zero.
        /// </summary>
        public int Quantity { set { labelQuantityOfNew.Content = value; } }        
    }
}
