using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Avalonia.Preview.Model;

namespace GTA5ModInstaller.Avalonia.Preview.ViewModels;

/// <summary>
/// State for a model that is being — or has been — previewed: the async load, the per-part toggles, and the
/// summary under the model name.
/// </summary>
public sealed partial class ModelPreview : ObservableObject
{
    /// <summary>
    /// Bumped by every Clear. LoadAsync captures it before awaiting, and a different value
    /// afterwards means a newer load or clear has taken over, so that result is dropped.
    /// </summary>
    private int _generation;
    private CancellationTokenSource? _cts;

    // Ped piece UI is mutually exclusive: enabling one switches another from the same slot off.
    private bool _syncing;

    /// <summary>The fully loaded model, or null while nothing is selected (or it failed to load).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPreview), nameof(Spinning), nameof(ShowPanel),
        nameof(Title), nameof(Stats), nameof(ViewerTitle))]
    [NotifyPropertyChangedFor(nameof(ViewerSubHeader))]
    [NotifyPropertyChangedFor(nameof(TrianglesCount))]
    [NotifyCanExecuteChangedFor(nameof(OpenCommand))]
    private WeaponModel? _model;

    /// <summary>True between LoadAsync and finishing the off-thread parse/load step.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowPanel))]
    private bool _isLoading;

    /// <summary>Whether the 3D viewer overlay is open.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Spinning))]
    private bool _isOpen;

    /// <summary>Ids of the parts that are switched on, as the viewport is told them.</summary>
    [ObservableProperty]
    private IReadOnlyCollection<string>? _visible;

    /// <summary>Textures on by default.</summary>
    [ObservableProperty] private bool _textured = true;
    // View options read by the viewport; bumping ResetCount asks it to reset the camera.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Spinning))]
    private bool _autoRotate;
    [ObservableProperty] private int _resetCount;

    /// <summary>One row per part of the loaded model that has geometry.</summary>
    public ObservableCollection<PreviewPieceViewModel> Pieces { get; } = new();
    public ObservableCollection<string> Warnings { get; } = new();

    public bool HasPreview => Model != null;
    public bool ShowPanel => HasPreview || IsLoading;

    // The idle spin is switched off.
    public bool Spinning => false;

    public string Title => Model?.Name ?? string.Empty;
    public string ViewerTitle => "VIEWER: " + (Model?.Name ?? string.Empty);
    public int TrianglesCount => Model == null ? 0 : Pieces.Where(p => p.IsOn).Sum(p => p.Triangles);

    // Part buttons only make sense once there's more than one part to turn off and on.
    public bool HasParts => Pieces.Count > 1;
    public bool IsPedModel => Pieces.Any(p => p.IsPedPart);

    // One tight row under the name: triangle count, then the texture/part totals.
    public string ViewerSubHeader => Model == null
        ? string.Empty
        : string.Format(CultureInfo.InvariantCulture, "{0:#,0} triangles shown · {1} texture(s) · {2} part(s)",
            TrianglesCount, Model.TextureCount, Pieces.Count);
    /// <summary>
    /// Unlike ViewerSubHeader, this totals every model part, including ones without geometry.
    /// Before the first toggle sync it falls back to each part's DefaultVisible.
    /// </summary>
    public string Stats
    {
        get
        {
            var model = Model;
            if (model == null)
            {
                return string.Empty;
            }
            var shown = model.Pieces
                .Where(p => Visible?.Contains(p.Id) ?? p.DefaultVisible)
                .Sum(p => p.Triangles);
            return string.Format(CultureInfo.InvariantCulture, "{0:#,0} triangles shown · {1} texture(s) · {2} part(s)",
                shown, model.TextureCount, model.Pieces.Count);
        }
    }

    [RelayCommand(CanExecute = nameof(HasPreview))]
    private void Open() => IsOpen = true;

    [RelayCommand]
    private void Close() => IsOpen = false;

    /// <summary>
    /// Only the change matters to the viewport; even wrapping past int.MaxValue still changes the
    /// value.
    /// </summary>
    [RelayCommand]
    private void ResetView() => ResetCount++;

    public async Task LoadAsync(Func<CancellationToken, WeaponModel?> load)
    {
        Clear();
        if (load == null)
        {
            return;
        }
        // Captured after this call's own Clear, so only a later Clear or LoadAsync can make it
        // stale.
        var generation = _generation;
        // Clear has already cancelled the previous load's token, so only this source is live.
        var cts = _cts = new CancellationTokenSource();
        IsLoading = true;

        WeaponModel? built = null;
        try
        {
            built = await Task.Run(() => load(cts.Token));
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch
        {
            // A malformed asset shouldn't be able to take the editor page down with it.
            built = null;
        }
        if (generation != _generation)
        {
            // A different model (or clear) was requested while we were parsing — the newer LoadAsync owns the panel now.
            return;
        }
        // This runs only after the generation check, so a stale load never turns off the spinner
        // of the newer load.
        IsLoading = false;
        // A failed or geometry-free result leaves Model null, so the panel and Open stay off.
        if (built == null || built.Pieces.All(p => p.IsEmpty))
        {
            return;
        }

        // Every part that has geometry gets a row. Ticking one off hides it; ticking one back on brings it back.
        foreach (var piece in built.Pieces.Where(p => !p.IsEmpty))
        {
            var vm = new PreviewPieceViewModel(piece, OnPieceChanged);
            Pieces.Add(vm);
        }

        foreach (var warning in built.Warnings)
        {
            Warnings.Add(warning);
        }

        // Visible is set before Model so Stats, raised by the Model change, reads the rows'
        // toggles rather than the defaults.
        Visible = VisibleIds();
        Model = built;
        // HasParts/IsPedModel read the pieces, so they are raised by hand.
        OnPropertyChanged(nameof(HasParts));
        OnPropertyChanged(nameof(IsPedModel));
    }

    /// <summary>Drops any loaded geometry — used whenever the previewed model changes for any reason.</summary>
    public void Clear()
    {
        // This comes first so any LoadAsync still awaiting sees the change and backs off.
        _generation++;
        _cts?.Cancel();
        _cts = null;
        IsLoading = false;
        Model = null;
        Pieces.Clear();
        Warnings.Clear();
        Visible = null;
        // Closes the viewer whenever the previewed model goes away.
        IsOpen = false;
        OnPropertyChanged(nameof(HasParts));
        OnPropertyChanged(nameof(IsPedModel));
    }

    // Ped pieces fill a <see cref="PreviewPieceViewModel.Slot"/>; others may ride on a <see cref="PreviewPieceViewModel.Bone"/>.
    // Turning one ON switches off the others in the same slot/bone.
    private void OnPieceChanged(PreviewPieceViewModel piece)
    {
        // Switching others off re-enters through their IsOn callbacks. The nested calls return
        // here, and the outer call rebuilds Visible once at the end.
        if (_syncing)
        {
            return;
        }
        _syncing = true;
        try
        {
            if (piece.IsOn)
            {
                // Slots match case-insensitively. A ped part with a blank slot falls through to
                // the bone rule. Turning a part off never touches the others.
                if (piece.IsPedPart && !string.IsNullOrWhiteSpace(piece.Slot))
                {
                    // The ped model slot picker: only one piece per Slot.
                    foreach (var other in Pieces)
                    {
                        if (!ReferenceEquals(other, piece) && other.IsPedPart &&
                            string.Equals(other.Slot, piece.Slot, StringComparison.OrdinalIgnoreCase))
                        {
                            other.IsOn = false;
                        }
                    }
                }
                else if (piece.Bone != null)
                {
                    foreach (var other in Pieces)
                    {
                        // Bones match exactly and case-sensitively. Unattached parts have a null
                        // Bone and never knock each other out.
                        if (!ReferenceEquals(other, piece) && other.Bone == piece.Bone)
                        {
                            other.IsOn = false;
                        }
                    }
                }
            }
        }
        finally
        {
            _syncing = false;
        }
        // A new set instance is assigned, so the change notification always fires.
        Visible = VisibleIds();
        OnPropertyChanged(nameof(Stats));
        OnPropertyChanged(nameof(TrianglesCount));
        OnPropertyChanged(nameof(ViewerSubHeader));
    }

    private HashSet<string> VisibleIds() => Pieces.Where(p => p.IsOn).Select(p => p.Id).ToHashSet();
}
