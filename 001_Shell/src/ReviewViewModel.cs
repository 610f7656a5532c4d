using System;
using GalaSoft.MvvmLight;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

/// <summary>
/// Media review panel. It would reach the camera's saved-media events through the attach and
/// detach delegates rather than through the camera view model itself.
/// </summary>
public sealed class ReviewViewModel : ObservableObject
{
    /// <summary>
    /// No member reads the arguments yet, so none is kept.
    /// </summary>
    public ReviewViewModel(Action<EventHandler<string>> attach, Action<EventHandler<string>> detach, SelectableCommunicator communicator,
        ISettingsService settingsService, IDialogService dialogService, IDispatcher dispatcher)
    {
    }
}
