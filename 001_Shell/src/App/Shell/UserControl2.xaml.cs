using System.Windows;
using System.Windows.Controls;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public sealed partial class StatusView : UserControl
    {
        /// <summary>
        /// The view is defined entirely by its markup.
        /// </summary>
        public StatusView()
        {
            InitializeComponent();
        }
    }
}
