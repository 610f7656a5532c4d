using System.Windows;
using System.Windows.Controls;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for UserControl6.xaml
    /// </summary>
    public sealed partial class BannerView : UserControl
    {
        /// <summary>
        /// The view is defined entirely by its markup.
        /// </summary>
        public BannerView()
        {
            InitializeComponent();
        }
    }
}
