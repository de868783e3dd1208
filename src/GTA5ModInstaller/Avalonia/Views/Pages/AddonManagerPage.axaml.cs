/*
 * Turns named controls from the page's XAML into file drop targets, and sends the local paths of
 * dropped files to a method on AddonManagerViewModel. InitializeComponent loads the XAML and looks
 * up fourteen zones by name. The constructor then runs AttachDropZoneHandlers, which depends on
 * that lookup having finished first. Several zones share one target: three feed vehicle
 * processing, and two each feed ped, general map, weapon and script processing. The addon, Menyoo
 * and ymap map zones each have their own method.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GTA5ModInstaller.ViewModels;

namespace GTA5ModInstaller.Avalonia.Views.Pages;

public partial class AddonManagerPage : UserControl
{
    /// <summary>
    /// Each zone field stays null when the XAML has no control with the matching name.
    /// SetupDropZone then skips it.
    /// </summary>
    private Control? _unifiedVehicleDropZone;
    private Control? _pedDropZone;
    private Control? _addonMapDropZone;
    private Control? _menyooMapDropZone;
    private Control? _ymapMapDropZone;
    private Control? _weaponDropZone;
    private Control? _weaponPreviewViewportDropZone;
    private Control? _reviewWorkstationDropZone;
    private Control? _previewViewportDropZone;
    private Control? _pedPreviewViewportDropZone;
    private Control? _unifiedMapDropZone;
    private Control? _stagedMapOverviewDropZone;
    private Control? _scriptDropZone;
    private Control? _scriptWorkstationDropZone;

    public AddonManagerPage()
    {
        InitializeComponent();
        // Must come after InitializeComponent, because before the lookup every zone field is still
        // null and nothing would be wired.
        AttachDropZoneHandlers();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);

        // Find drop zones using named controls
        _unifiedVehicleDropZone = this.FindControl<Control>("UnifiedVehicleDropZone");
        _pedDropZone = this.FindControl<Control>("PedDropZone");
        _pedPreviewViewportDropZone = this.FindControl<Control>("PedPreviewViewportDropZone");
        _unifiedMapDropZone = this.FindControl<Control>("UnifiedMapDropZone");
        _stagedMapOverviewDropZone = this.FindControl<Control>("StagedMapOverviewDropZone");
        _addonMapDropZone = this.FindControl<Control>("AddonMapDropZone");
        _menyooMapDropZone = this.FindControl<Control>("MenyooMapDropZone");
        _ymapMapDropZone = this.FindControl<Control>("YmapMapDropZone");
        _weaponDropZone = this.FindControl<Control>("WeaponDropZone");
        _weaponPreviewViewportDropZone = this.FindControl<Control>("WeaponPreviewViewportDropZone");
        _reviewWorkstationDropZone = this.FindControl<Control>("ReviewWorkstationDropZone");
        _previewViewportDropZone = this.FindControl<Control>("PreviewViewportDropZone");
        _scriptDropZone = this.FindControl<Control>("ScriptDropZone");
        _scriptWorkstationDropZone = this.FindControl<Control>("ScriptWorkstationDropZone");
    }

    private void AttachDropZoneHandlers()
    {
        // Vehicle drop zone
        SetupDropZone(_unifiedVehicleDropZone, async (vm, files) => await vm.ProcessVehicleDropAsync(files));
        SetupDropZone(_reviewWorkstationDropZone, async (vm, files) => await vm.ProcessVehicleDropAsync(files));
        SetupDropZone(_previewViewportDropZone, async (vm, files) => await vm.ProcessVehicleDropAsync(files));
        
        // Ped drop zone
        SetupDropZone(_pedDropZone, async (vm, files) => await vm.ProcessPedDropAsync(files));
        SetupDropZone(_pedPreviewViewportDropZone, async (vm, files) => await vm.ProcessPedDropAsync(files));

        SetupDropZone(_unifiedMapDropZone, async (vm, files) => await vm.ProcessMapDropAsync(files));
        SetupDropZone(_stagedMapOverviewDropZone, async (vm, files) => await vm.ProcessMapDropAsync(files));
        
        // Map drop zone
        SetupDropZone(_addonMapDropZone, async (vm, files) => await vm.ProcessAddonMapDropAsync(files));
        SetupDropZone(_menyooMapDropZone, async (vm, files) => await vm.ProcessMenyooMapDropAsync(files));
        SetupDropZone(_ymapMapDropZone, async (vm, files) => await vm.ProcessYmapMapDropAsync(files));
        
        // Weapon drop zone
        SetupDropZone(_weaponDropZone, async (vm, files) => await vm.ProcessWeaponDropAsync(files));
        SetupDropZone(_weaponPreviewViewportDropZone, async (vm, files) => await vm.ProcessWeaponDropAsync(files));
        
        // Script drop zone
        SetupDropZone(_scriptDropZone, async (vm, files) => await vm.ProcessScriptDropAsync(files));
        SetupDropZone(_scriptWorkstationDropZone, async (vm, files) => await vm.ProcessScriptDropAsync(files));
    }

    /// <summary>
    /// Adds drag handlers to one zone. A file drag over the zone gets the Copy effect and dims the
    /// zone to 0.85 opacity, and leaving or dropping restores 1.0. Drags that carry no files are
    /// not marked handled here.
    /// </summary>
    private void SetupDropZone(Control? zone, System.Func<AddonManagerViewModel, string[], System.Threading.Tasks.Task> onDrop)
    {
        if (zone == null) return;
        
        DragDrop.SetAllowDrop(zone, true);
        
        // Listening to both Direct and Bubble lets drags over child elements inside the zone reach
        // these handlers too.
        zone.AddHandler(DragDrop.DragEnterEvent, (s, e) =>
        {
            if (e.DataTransfer?.Contains(DataFormat.File) is true)
            {
                e.DragEffects = DragDropEffects.Copy;
                zone.Opacity = 0.85;
                e.Handled = true;
            }
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        
        // Sets Copy again on every move, so the drop stays allowed while the pointer travels
        // inside the zone.
        zone.AddHandler(DragDrop.DragOverEvent, (s, e) =>
        {
            if (e.DataTransfer?.Contains(DataFormat.File) is true)
            {
                e.DragEffects = DragDropEffects.Copy;
                e.Handled = true;
            }
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        
        zone.AddHandler(DragDrop.DragLeaveEvent, (s, e) =>
        {
            zone.Opacity = 1.0;
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        
        zone.AddHandler(DragDrop.DropEvent, async (s, e) =>
        {
            // Opacity is reset first, even when the drop carries no files.
            zone.Opacity = 1.0;
            
            if (e.DataTransfer?.Contains(DataFormat.File) == true)
            {
                var items = e.DataTransfer.TryGetFiles();
                // Turns each dropped storage item into its local path, so two dropped files give a
                // two-element string array.
                var files = items?.Select(f => f.Path.LocalPath).ToArray();
                
                // A null or empty result fails this test, so the view model is never called with
                // no files.
                if (files?.Length > 0)
                {
                    // DataContext is read at drop time, so a view model assigned after
                    // construction still works. Any other DataContext type makes the drop do
                    // nothing.
                    var vm = DataContext as AddonManagerViewModel;
                    if (vm != null)
                    {
                        await onDrop(vm, files);
                    }
                }
                // A file drop is marked handled even when nothing was processed, which stops it
                // from reaching an outer zone's handler through bubbling.
                e.Handled = true;
            }
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }
}
