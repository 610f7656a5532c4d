using System.Windows.Controls;

namespace App.Shell
{
    /// <summary>
    /// Plain control that marks activity in the pulse view.
    /// </summary>
    public sealed class ActivityIndicator : Control
    {
    }
}
