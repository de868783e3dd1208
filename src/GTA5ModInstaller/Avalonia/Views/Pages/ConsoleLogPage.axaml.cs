/*
 * Keeps the log view showing its newest entry by scrolling the named ScrollViewer to the end every
 * time MainViewModel.LogMessages changes.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GTA5ModInstaller.ViewModels;
using Avalonia.Threading;

namespace GTA5ModInstaller.Avalonia.Views.Pages;

public partial class ConsoleLogPage : UserControl
{
    private ScrollViewer? _logScrollViewer;

    public ConsoleLogPage()
    {
        InitializeComponent();
        this.DataContextChanged += ConsoleLogPage_DataContextChanged;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        _logScrollViewer = this.FindControl<ScrollViewer>("LogScrollViewer");
    }

    private void ConsoleLogPage_DataContextChanged(object? sender, System.EventArgs e)
    {
        if (this.DataContext is MainViewModel viewModel)
        {
            viewModel.LogMessages.CollectionChanged += (s, ev) =>
            {
                // Posting to the UI thread runs the scroll after the current change is processed,
                // whichever thread raised the collection event.
                Dispatcher.UIThread.Post(() =>
                {
                    _logScrollViewer?.ScrollToEnd();
                });
            };
        }
    }
}
