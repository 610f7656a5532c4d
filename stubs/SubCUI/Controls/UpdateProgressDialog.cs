// Stand-in for the outside library's update progress window: a status line and an update button.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SoldeNiaTools.SubCUI.Controls
{
    public class UpdateProgressDialog : Window
    {
        private readonly TextBlock status = new TextBlock { Margin = new Thickness(8) };

        public UpdateProgressDialog(Action updateClicked)
        {
            var update = new Button { Content = "Update", Margin = new Thickness(8) };
            update.Click += (sender, e) => updateClicked?.Invoke();
            var panel = new StackPanel();
            panel.Children.Add(status);
            panel.Children.Add(update);
            Content = panel;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        public string StatusText
        {
            get => status.Text;
            set => status.Text = value;
        }
    }
}
