using System.Windows;
using System.Windows.Controls;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for UserControl3.xaml
    /// </summary>
    public sealed partial class FooterView : UserControl
    {
        /// <summary>
        /// The view is defined entirely by its markup.
        /// </summary>
        public FooterView()
        {
            InitializeComponent();
        }
    }
}
