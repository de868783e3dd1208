/*
 * Loads the page's XAML layout and adds no logic of its own.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GTA5ModInstaller.Avalonia.Views.Pages;

public partial class CoreModsPage : UserControl
{
    public CoreModsPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
