/*
 * Passes handling files, archives or folders dropped onto the page to HandlingEditorViewModel, and
 * runs the view model's initialisation once the page has loaded. The drag handlers mark any drag
 * that carries files as a copy. The drop handler takes only the first path, checks it against a
 * list of extensions or as an existing folder, and awaits the view model's processing.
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
    public partial class HandlingEditorPage : UserControl
    {
        public HandlingEditorPage()
        {
            InitializeComponent();

            AddHandler(DragDrop.DragEnterEvent, UserControl_DragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragOverEvent, UserControl_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, UserControl_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // Waits for Loaded so that DataContext is set before InitializeAsync is called.
            Loaded += HandlingEditorPage_Loaded;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async void HandlingEditorPage_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as HandlingEditorViewModel;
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
                                // This is the widest list of the pages: ".meta" and ".rpf" are
                                // accepted along with ".xml", ".oiv" and archives; matching
                                // ignores case because of the lower-casing.
                                bool isSupportedFile = ext == ".meta" || ext == ".xml" || ext == ".zip" || ext == ".rar" || ext == ".oiv" || ext == ".rpf" || ext == ".7z";
                                // Folders pass separately because their paths usually have no
                                // extension.
                                if (isSupportedFile || Directory.Exists(droppedFile))
                                {
                                    var vm = DataContext as HandlingEditorViewModel;
                                    if (vm != null)
                                    {
                                        // Awaited inside the try, so any failure during processing
                                        // is caught and discarded.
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
