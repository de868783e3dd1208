/*
 * Turns files or folders dragged onto the page into a mod-package conversion handled by
 * FiveMConverterViewModel. The drag handlers accept only drags that carry files and, on entry,
 * swap the icon and title of one of two drop zones; leaving or dropping restores both. On drop,
 * the first dropped path is checked against a set of archive extensions (or as a folder), and the
 * view model's IsFiveMToStoryMode flag picks the processing method. The same flag also picks which
 * zone gets highlighted.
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
    public partial class FiveMConverterPage : UserControl
    {
        /// <summary>
        /// Controls found by name after the XAML loads, one set per conversion direction;
        /// FindControl can return null, so every method that uses them checks for null first.
        /// </summary>
        private Border _dropZoneBorder;
        private TextBlock _dropZoneIcon;
        private TextBlock _dropZoneTitle;
        private Border _storyDropZoneBorder;
        private TextBlock _storyDropZoneIcon;
        private TextBlock _storyDropZoneTitle;

        public FiveMConverterPage()
        {
            InitializeComponent();

            // AddHandler with Direct and Bubble lets the page receive drag events raised over its
            // child controls as well as over itself.
            AddHandler(DragDrop.DragEnterEvent, UserControl_DragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragOverEvent, UserControl_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragLeaveEvent, UserControl_DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, UserControl_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _dropZoneBorder = this.FindControl<Border>("DropZoneBorder");
            _dropZoneIcon = this.FindControl<TextBlock>("DropZoneIcon");
            _dropZoneTitle = this.FindControl<TextBlock>("DropZoneTitle");
            _storyDropZoneBorder = this.FindControl<Border>("StoryDropZoneBorder");
            _storyDropZoneIcon = this.FindControl<TextBlock>("StoryDropZoneIcon");
            _storyDropZoneTitle = this.FindControl<TextBlock>("StoryDropZoneTitle");
        }

        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            // Only drags that carry files get Copy and the highlight; any other data gets None, so
            // the drop is refused.
            if (e.DataTransfer != null && e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.Copy;
                ApplyDropVisualHighlight();
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            // Runs the same file check on each move over the page but leaves the visuals alone,
            // since DragEnter has already set them.
            if (e.DataTransfer != null && e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.Copy;
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
            ResetDropZoneVisual();
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            // Resets first, so the highlight set on entry is cleared whether or not the drop is
            // accepted.
            ResetDropZoneVisual();
            // Any exception from reading the drop or starting processing is discarded, and the
            // page stays in its reset state.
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
                            // Only the first dropped item is used; any further items are ignored.
                            string droppedFile = files[0].Path.LocalPath;
                            if (!string.IsNullOrEmpty(droppedFile))
                            {
                                // Lower-casing lets "Car.ZIP" match ".zip"; a folder such as
                                // "C:\mods\car" has extension "", so only Directory.Exists lets it
                                // through.
                                string ext = Path.GetExtension(droppedFile).ToLowerInvariant();
                                if (ext == ".zip" || ext == ".rar" || ext == ".7z" || ext == ".rpf" || Directory.Exists(droppedFile))
                                {
                                    var vm = DataContext as FiveMConverterViewModel;
                                    if (vm != null)
                                    {
                                        // Reads the same mode flag as ApplyDropVisualHighlight, so
                                        // the drop goes to the pipeline whose zone was
                                        // highlighted.
                                        if (vm.IsFiveMToStoryMode)
                                        {
                                            vm.ProcessStoryPackageAsync(droppedFile);
                                        }
                                        else
                                        {
                                            vm.ProcessPackageAsync(droppedFile);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Highlights the story zone when the view model is in FiveM-to-story mode, and the other
        /// zone otherwise; with no matching view model it falls back to the non-story zone.
        /// </summary>
        private void ApplyDropVisualHighlight()
        {
            var vm = DataContext as FiveMConverterViewModel;
            if (vm != null && vm.IsFiveMToStoryMode)
            {
                if (_storyDropZoneTitle != null)
                {
                    _storyDropZoneTitle.Text = "⬇️ THẢ TAY ĐỂ BÓC TÁCH VÀ ĐÓNG GÓI SANG STORY ADD-ON (DLC.RPF)!";
                }
                if (_storyDropZoneIcon != null)
                {
                    _storyDropZoneIcon.Text = "📥";
                }
            }
            else
            {
                if (_dropZoneTitle != null)
                {
                    _dropZoneTitle.Text = "⬇️ THẢ TAY ĐỂ TỰ ĐỘNG BÓC TÁCH VÀ CHUYỂN ĐỔI SANG FIVEM!";
                }
                if (_dropZoneIcon != null)
                {
                    _dropZoneIcon.Text = "📥";
                }
            }
        }

        /// <summary>
        /// Restores both zones no matter the current mode, so a mode change during a drag still
        /// leaves no stale highlight.
        /// </summary>
        private void ResetDropZoneVisual()
        {
            if (_dropZoneTitle != null)
            {
                _dropZoneTitle.Text = "KÉO & THẢ GÓI MOD GTA 5 (.ZIP, .RAR, .7Z, .RPF) VÀO ĐÂY";
            }
            if (_dropZoneIcon != null)
            {
                _dropZoneIcon.Text = "🏎️";
            }
            if (_storyDropZoneTitle != null)
            {
                _storyDropZoneTitle.Text = "KÉO & THẢ RESOURCE FIVEM HOẶC FILE NÉN (.ZIP, .RAR, .7Z) VÀO ĐÂY";
            }
            if (_storyDropZoneIcon != null)
            {
                _storyDropZoneIcon.Text = "⚡";
            }
        }
    }
}
