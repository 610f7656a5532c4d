/*
 * Code-behind for a view whose constructor only loads its XAML.
 */
using System.Windows.Controls;


namespace App.Shell
{
    public sealed partial class LoadingView : UserControl
    {

        public LoadingView()
        {
            InitializeComponent();
        }   

    }
}
