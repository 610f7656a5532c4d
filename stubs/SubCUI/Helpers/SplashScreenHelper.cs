// Stand-in for the outside library's splash screen: a small borderless window closed when the application first activates.
using System.Reflection;
using System.Windows;

namespace SoldeNiaTools.SubCUI.Helpers
{
    public static class SplashScreenHelper
    {
        public static void Show()
        {
            var splash = new Window {
                WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                Content = Assembly.GetEntryAssembly()?.GetName().Name + " …",
                Padding = new Thickness(24),
            };
            var app = Application.Current;
            if (app != null) app.Activated += Close;
            splash.Show();

            void Close(object sender, System.EventArgs e)
            {
                app.Activated -= Close;
                splash.Close();
            }
        }
    }
}
