/*
 * Code-behind for a progress view; its constructor only loads the XAML, and no behaviour is added
 * in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for UserControl4.xaml
    /// </summary>
    public sealed partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
