/*
 * Once the page has loaded, starts the DashboardViewModel's game watcher and runs one process
 * check. It does nothing when DataContext is of another type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GTA5ModInstaller.ViewModels;

namespace GTA5ModInstaller.Avalonia.Views.Pages;

public partial class DashboardPage : UserControl
{
    public DashboardPage()
    {
        InitializeComponent();
        this.Loaded += DashboardPage_Loaded;
    }

    private void DashboardPage_Loaded(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is DashboardViewModel vm)
        {
            vm.StartGameWatcher();
            // The returned task is discarded, so the Loaded handler does not wait for the check to
            // finish.
            _ = vm.CheckGameProcessRealtimeAsync(); // One-time check on load
        }
    }
}
