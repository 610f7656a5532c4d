/*
 * Holds one named task's status text, progress and success flag as bindable properties; progress
 * starts at -1, is set only inside the class, and a real change also raises progressChanged with
 * the new value.
 */
using GalaSoft.MvvmLight;
using SoldeNiaTools;
using System;

public sealed class ProgressItem : ObservableObject
{
    private string status;
    private string name;
    private double progress = -1;
    private bool succeeded;
    private EventHandler<double> progressChanged;

    public ProgressItem(string name)
    {
        this.name = name;
    }

    public string Status { get => status; set => Set(ref status, value); }
    public string Name { get => name; set => Set(ref name, value); }
    public double Progress { get => progress; private set { if (Set(ref progress, value)) progressChanged?.Invoke(this, value); } }
    public bool Succeeded { get => succeeded; set => Set(ref succeeded, value); }
}
