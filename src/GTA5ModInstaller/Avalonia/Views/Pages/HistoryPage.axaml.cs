/*
 * Reloads the install history from HistoryViewModel each time the page raises Loaded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GTA5ModInstaller.ViewModels;

namespace GTA5ModInstaller.Avalonia.Views.Pages
{
    public partial class HistoryPage : UserControl
    {
        public HistoryPage()
        {
            InitializeComponent();
            Loaded += HistoryPage_Loaded;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// A DataContext that is not a HistoryViewModel leaves the list unrefreshed.
        /// </summary>
        private async void HistoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is HistoryViewModel vm)
            {
                await vm.RefreshHistoryAsync();
            }
        }
    }
}
