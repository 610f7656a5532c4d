using System.Windows;
using System.Windows.Controls;

namespace App.Shell
{
    /// <summary>
    /// A window to type a search of the camera's scripting API into.
    /// </summary>
    public sealed class ApiSearch : Window
    {
        public ApiSearch()
        {
            Title = "API Search";
            Width = 400;
            Height = 120;
            Content = new TextBox();
        }

        public static void ShowApiSearch() => new ApiSearch().Show();
    }
}
