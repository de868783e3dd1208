/*
 * Passes context-menu actions on mod rows to the page's view model. Each handler reads the clicked
 * menu item's DataContext as a DownloadModItem and calls the matching edit, attach or delete
 * method. A click does nothing unless both the menu item and the page have the expected data
 * types.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.ViewModels;

namespace GTA5ModInstaller.Avalonia.Views.Pages
{
    public partial class ReplaceModPage : UserControl
    {
        public ReplaceModPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu item's DataContext is taken to be the mod for that row; it is not read from the
        /// page's selection.
        /// </summary>
        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem && menuItem.DataContext is DownloadModItem mod)
            {
                if (DataContext is ReplaceModViewModel vm)
                {
                    vm.OpenEditModal(mod);
                }
            }
        }

        private void AttachMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem && menuItem.DataContext is DownloadModItem mod)
            {
                if (DataContext is ReplaceModViewModel vm)
                {
                    vm.AttachFile(mod);
                }
            }
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem && menuItem.DataContext is DownloadModItem mod)
            {
                if (DataContext is ReplaceModViewModel vm)
                {
                    vm.DeleteMod(mod);
                }
            }
        }
    }
}
