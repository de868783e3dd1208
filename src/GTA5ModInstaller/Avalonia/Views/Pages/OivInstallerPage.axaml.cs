/*
 * Lets the user load a mod package by dragging a file onto the page, and keeps the page in step
 * with its view model. The drag handlers accept any drag that carries files and change the
 * drop-zone text while hovering. On drop, they pass the first file to the view model if its
 * extension is accepted. When the DataContext becomes the installer view model, the page draws the
 * package icon and redraws it when the manifest or loaded-package state changes. It also scrolls
 * the log to the end whenever log entries change. The icon comes from a file path, then from
 * embedded bytes, and otherwise falls back to a default glyph.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GTA5ModInstaller.Localization;
using GTA5ModInstaller.ViewModels;
using System;
using System.IO;
using System.Linq;

namespace GTA5ModInstaller.Avalonia.Views.Pages
{
    public partial class OivInstallerPage : UserControl
    {
        /// <summary>
        /// Cached drop-zone controls found by name; any of them may be null, so every use checks
        /// first.
        /// </summary>
        private Border? _dropZoneBorder;
        private TextBlock? _dropZoneIcon;
        private TextBlock? _dropZoneTitle;

        public OivInstallerPage()
        {
            InitializeComponent();

            // Đăng ký xử lý kéo thả tay (Drag & Drop) khi vào màn hình Cài Gói
            AddHandler(DragDrop.DragEnterEvent, UserControl_DragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // Including Bubble lets drag events raised on child controls inside the page reach
            // these handlers too.
            AddHandler(DragDrop.DragOverEvent, UserControl_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragLeaveEvent, UserControl_DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, UserControl_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // Liên kết và theo dõi ViewModel để nạp hình Logo Gói Mod
            DataContextChanged += OivInstallerPage_DataContextChanged;
        }

        private void InitializeComponent()
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            _dropZoneBorder = this.FindControl<Border>("DropZoneBorder");
            _dropZoneIcon = this.FindControl<TextBlock>("DropZoneIcon");
            _dropZoneTitle = this.FindControl<TextBlock>("DropZoneTitle");

            DragDrop.SetAllowDrop(this, true);
            if (_dropZoneBorder != null)
            {
                DragDrop.SetAllowDrop(_dropZoneBorder, true);
            }
        }

        /// <summary>
        /// Draws the icon once, right away, for the new view model. Later refreshes and log scrolls
        /// are posted to the UI dispatcher, which queues them on the UI thread whichever thread
        /// raised the event.
        /// </summary>
        private void OivInstallerPage_DataContextChanged(object? sender, EventArgs e)
        {
            if (DataContext is OivInstallerViewModel vm)
            {
                UpdatePackageIcon(vm.CurrentManifest);

                vm.PropertyChanged += (s, ev) =>
                {
                    if (ev.PropertyName == nameof(OivInstallerViewModel.CurrentManifest) ||
                        ev.PropertyName == nameof(OivInstallerViewModel.HasLoadedPackage))
                    {
                        global::Avalonia.Threading.Dispatcher.UIThread.Post(() => UpdatePackageIcon(vm.CurrentManifest));
                    }
                };

                // The scroll is queued rather than run inline, so it runs on the UI thread after
                // the current change handler returns.
                vm.InstallLogs.CollectionChanged += (s, ev) =>
                {
                    global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        var scrollViewer = this.FindControl<ScrollViewer>("LogScrollViewer");
                        scrollViewer?.ScrollToEnd();
                    });
                };
            }
        }

        /// <summary>
        /// Tries sources in order: IconPath if that file exists, then IconBytes if there are any,
        /// then the default glyph. If the image control is missing, nothing changes.
        /// </summary>
        private void UpdatePackageIcon(Models.OivManifest? manifest)
        {
            var iconImg = this.FindControl<Image>("PackageIconImage");
            var defaultIconTb = this.FindControl<TextBlock>("PackageDefaultBoxIcon");
            if (iconImg == null) return;

            if (manifest != null)
            {
                // If decoding the file throws, the empty catch moves on to the byte source instead
                // of failing.
                if (!string.IsNullOrWhiteSpace(manifest.IconPath) && File.Exists(manifest.IconPath))
                {
                    try
                    {
                        iconImg.Source = new global::Avalonia.Media.Imaging.Bitmap(manifest.IconPath);
                        iconImg.IsVisible = true;
                        if (defaultIconTb != null) defaultIconTb.IsVisible = false;
                        return;
                    }
                    catch { }
                }

                // Used when there is no icon file or it could not be decoded. A decode error here
                // falls through to the default glyph.
                if (manifest.IconBytes != null && manifest.IconBytes.Length > 0)
                {
                    try
                    {
                        using (var ms = new MemoryStream(manifest.IconBytes))
                        {
                            iconImg.Source = new global::Avalonia.Media.Imaging.Bitmap(ms);
                            iconImg.IsVisible = true;
                            if (defaultIconTb != null) defaultIconTb.IsVisible = false;
                            return;
                        }
                    }
                    catch { }
                }
            }

            // Reached when the manifest is null or neither source decoded. Clearing Source keeps a
            // previous package's icon from lingering.
            iconImg.Source = null;
            iconImg.IsVisible = false;
            if (defaultIconTb != null) defaultIconTb.IsVisible = true;
        }

        // ==========================================
        // HỆ THỐNG KÉO THẢ TAY VÀO TRANG CÀI FILE GÓI MOD
        // ==========================================

        private void UserControl_DragEnter(object? sender, DragEventArgs e)
        {
            // Only drags that carry files get the Copy effect and the hover text. Marking the
            // event handled stops it bubbling further.
            if (e.DataTransfer != null && e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.Copy;
                ApplyDropVisualHighlight();
                e.Handled = true;
            }
            else
            {
                // None shows the no-drop cursor and leaves the drop-zone text unchanged.
                e.DragEffects = DragDropEffects.None;
            }
        }

        private void UserControl_DragOver(object? sender, DragEventArgs e)
        {
            if (e.DataTransfer != null && e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private void UserControl_DragLeave(object? sender, DragEventArgs e)
        {
            ResetDropZoneVisual();
        }

        private void UserControl_Drop(object? sender, DragEventArgs e)
        {
            // The text is reset first, so it returns to normal even if the drop is rejected or
            // throws.
            ResetDropZoneVisual();
            try
            {
                if (e.DataTransfer != null)
                {
                    var items = e.DataTransfer.TryGetFiles();
                    if (items != null && items.Length > 0)
                    {
                        // Only the first dropped file is used; any others are ignored.
                        var file = items[0];
                        var filePath = file.Path.LocalPath;

                        if (!string.IsNullOrEmpty(filePath))
                        {
                            string ext = Path.GetExtension(filePath).ToLowerInvariant();
                            // The extension is lowercased first, so ".OIV" matches too. Archive
                            // types are accepted along with the package types named in the
                            // drop-zone text.
                            if (ext == ".nexus" || ext == ".oiv" || ext == ".oivs" || ext == ".zip" || ext == ".rar" || ext == ".7z")
                            {
                                if (DataContext is OivInstallerViewModel vm)
                                {
                                    // Busy state and status text are set before loading starts.
                                    // The load call is not awaited, so this handler returns while
                                    // loading continues.
                                    vm.IsBusy = true;
                                    vm.StatusMessage = string.Format(L.Tr("Oiv.LoadingPackageStatus", "Đang nạp và giải mã gói mod '{0}'..."), Path.GetFileName(filePath));
                                    vm.ProcessIncomingOivFileOrArchiveAsync(filePath);
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Hover text, set on drag enter only when the drag carries files.
        /// </summary>
        private void ApplyDropVisualHighlight()
        {
            if (_dropZoneTitle != null)
            {
                _dropZoneTitle.Text = "⬇\uFE0F THẢ TAY ĐỂ NẠP GÓI MOD VÀO TOOL NGAY!";
            }
            if (_dropZoneIcon != null)
            {
                _dropZoneIcon.Text = "📥";
            }
        }

        /// <summary>
        /// Restores the idle text; called on drag leave and on every drop.
        /// </summary>
        private void ResetDropZoneVisual()
        {
            if (_dropZoneTitle != null)
            {
                _dropZoneTitle.Text = "KÉO & THẢ GÓI CÀI ĐẶT (.NEXUS, .OIV, .OIVS) VÀO ĐÂY";
            }
            if (_dropZoneIcon != null)
            {
                _dropZoneIcon.Text = "📄";
            }
        }
    }
}
