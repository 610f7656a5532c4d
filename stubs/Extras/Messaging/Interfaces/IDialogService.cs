// Stand-in for the outside library's message-box service contract.
using System.Windows;

namespace SoldeNiaTools.Extras.Messaging.Interfaces
{
    public interface IDialogService
    {
        void Show(string message, string caption, MessageBoxButton button = MessageBoxButton.OK);

        MessageBoxResult ShowDialog(string message, string caption, MessageBoxButton button);
    }
}
