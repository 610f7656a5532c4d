// Stand-in for the outside library's WPF dialog service: shows the texts in a message box.
using System.Windows;
using SoldeNiaTools.Extras.Messaging.Interfaces;

namespace SoldeNiaTools.Extras.Messaging.Services
{
    public class SoldeNiaDialogService : IDialogService
    {
        public void Show(string message, string caption, MessageBoxButton button = MessageBoxButton.OK) => MessageBox.Show(message, caption, button);

        public MessageBoxResult ShowDialog(string message, string caption, MessageBoxButton button) => MessageBox.Show(message, caption, button);
    }
}
