using CommunityToolkit.Mvvm.ComponentModel;

namespace GTA5ModInstaller.ViewModels;

/// <summary>
/// The base of every view model: the busy flag and the status line that the pages show.
/// </summary>
public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _statusMessage = string.Empty;
}
