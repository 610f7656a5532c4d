using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using SoldeNiaRayfinControl.Models;

using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;

public sealed partial class CommunicatorSelectionViewModel : ObservableObject, INotifier
{
    private int _selectedIndex;
    private RelayCommand _selectionChangedCmd;
    private SelectionState _selectionState;

    /// <summary>
    /// Instantiates a new <see cref="CommunicatorSelectionViewModel"/>
    /// </summary>
    /// <param name="communicator"></param>
    /// <param name="settings"></param>
    /// <param name="dialogService"></param>
    /// <param name="helpService"></param>
    public CommunicatorSelectionViewModel(SelectableCommunicator communicator, ISettingsService settings, IDialogService dialogService, IHelpService helpService)
    {
        Communicator = communicator;
        // Only links present at construction are subscribed; the cast throws InvalidCastException
        // for a link that does not implement this IMiniCommunicator type.
        foreach (ICommunicator item in Communicator.Communicators)
        {
            ((IMiniCommunicator<CommunicatorAddress, CommunicationData, string>)item).IsConnectedChanged += Communicator_IsConnectedChanged;
        }
    }

    public event EventHandler<NotifyEventArgs> Notify;

    public SelectableCommunicator Communicator { get; private set; }

    public IReadOnlyList<ICommunicator> Communicators => Communicator.Communicators;

    /// <summary>
    /// Marked Savable so the chosen link index can be kept with the settings.
    /// </summary>
    [Savable]
    public int SelectedIndex
    {
        // Index into Communicators; nothing here keeps it within the list bounds.
        get => _selectedIndex;
        set => Set(ref _selectedIndex, value);
    }

    public RelayCommand SelectionChangedCmd
        => _selectionChangedCmd ?? (_selectionChangedCmd = new RelayCommand(SelectionChanged));

    /// <summary>
    /// A link that connects becomes the chosen one, so the panels follow the link the user just
    /// opened.
    /// </summary>
    private void Communicator_IsConnectedChanged(object sender, bool isConnected)
    {
        var index = Communicators.ToList().IndexOf(sender as ICommunicator);
        if (isConnected && index >= 0 && index != SelectedIndex)
        {
            SelectedIndex = index;
            SelectionChanged();
        }
    }

    private void SelectionChanged() => Communicator.Select(SelectedIndex);

    /// <summary>
    /// Only the type of the <c>_selectionState</c> field is known; nothing reads it.
    /// </summary>
    private enum SelectionState
    {
    }
}
