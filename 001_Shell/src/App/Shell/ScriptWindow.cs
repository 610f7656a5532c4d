using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace App.Shell
{
    /// <summary>
    /// Shows the DataContext's Script and, while a script runs, its lines with the executing one
    /// selected. Created once per script editor, so closing only hides it.
    /// </summary>
    public sealed class ScriptWindow : Window
    {
        private readonly ListBox _details = new ListBox { Height = 150, Visibility = Visibility.Collapsed };

        public ScriptWindow()
        {
            Title = "Script";
            Width = 400;
            Height = 500;
            var script = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            script.SetBinding(TextBox.TextProperty, new Binding("Script") { Mode = BindingMode.OneWay });
            _details.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ExecutingScriptLines"));
            _details.SetBinding(Selector.SelectedIndexProperty, new Binding("ScriptExecutionIndex") { Mode = BindingMode.OneWay });
            var panel = new DockPanel();
            DockPanel.SetDock(_details, Dock.Bottom);
            panel.Children.Add(_details);
            panel.Children.Add(script);
            Content = panel;
        }

        /// <summary>
        /// Shows or hides the executing lines; may be set from any thread.
        /// </summary>
        public bool IsShowScriptDetails
        {
            get => Dispatcher.Invoke(() => _details.Visibility == Visibility.Visible);
            set => Dispatcher.Invoke(() => _details.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
