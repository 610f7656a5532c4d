using GalaSoft.MvvmLight;
using SoldeNiaTools.Communicators.Interfaces;

/// <summary>
/// White balance panel; the container builds it like the other camera setting panels. No member
/// reads the communicator yet, so it is not kept.
/// </summary>
public sealed class WhiteBalanceViewModel : ObservableObject
{
    public WhiteBalanceViewModel(ICommunicator communicator)
    {
    }
}
