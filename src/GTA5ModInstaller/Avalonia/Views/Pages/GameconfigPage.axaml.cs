/*
 * Takes configuration files or archives dropped onto the page and passes them to
 * GameconfigViewModel, and starts the view model's initialisation once the page has loaded. The
 * drag handlers accept any drag that carries files. The drop handler then filters by extension,
 * passes on only the first path and awaits the view model's processing.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GTA5ModInstaller.ViewModels;

namespace GTA5ModInstaller.Avalonia.Views.Pages
{
    public partial class GameconfigPage : UserControl
    {
        public GameconfigPage()
        {
            InitializeComponent();

            // There is no DragLeave handler because this page changes no visuals during a drag.
            AddHandler(DragDrop.DragEnterEvent, UserControl_DragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragOverEvent, UserControl_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, UserControl_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // Initialisation waits for Loaded so that DataContext has been assigned; if it still
            // holds another type, nothing is initialised.
            Loaded += GameconfigPage_Loaded;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async void GameconfigPage_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as GameconfigViewModel;
            if (vm != null)
            {
                await vm.InitializeAsync();
            }
        }

        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            if (e.DataTransfer != null && e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.Copy;
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            if (e.DataTransfer != null && e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.Copy;
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private async void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.DataTransfer != null)
                {
                    var filesAsync = e.DataTransfer.TryGetFiles();
                    if (filesAsync != null)
                    {
                        var files = System.Linq.Enumerable.ToArray(filesAsync);
                        if (files != null && files.Length > 0)
                        {
                            string droppedFile = files[0].Path.LocalPath;
                            if (!string.IsNullOrEmpty(droppedFile))
                            {
                                string ext = Path.GetExtension(droppedFile).ToLowerInvariant();
                                // Folders are not accepted here, and neither is ".rpf"; an ".oiv"
                                // package is, alongside ".xml" and the common archives.
                                if (ext == ".xml" || ext == ".zip" || ext == ".rar" || ext == ".7z" || ext == ".oiv")
                                {
                                    var vm = DataContext as GameconfigViewModel;
                                    if (vm != null)
                                    {
                                        // Awaited inside the try, so exceptions thrown by the view
                                        // model's processing are also caught and discarded.
                                        await vm.ProcessFileDropAsync(droppedFile);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
