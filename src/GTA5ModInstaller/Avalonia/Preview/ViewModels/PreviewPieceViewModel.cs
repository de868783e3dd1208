using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Avalonia.Preview.Model;

namespace GTA5ModInstaller.Avalonia.Preview.ViewModels;

/// <summary>
/// One entry of the part list under the preview — label, eye toggle, triangle count — without any
/// viewport or loader concerns.
/// </summary>
public sealed partial class PreviewPieceViewModel : ObservableObject
{
    private readonly Action<PreviewPieceViewModel> _changed;

    public PreviewPiece Piece { get; }
    public string Id => Piece.Id;
    public string Label => Piece.Label;
    public string Kind => Piece.Kind;
    public string? Slot => Piece.Slot;
    public string? SlotDescription => Piece.SlotDescription;
    public bool IsPedPart => Piece.IsPedPart;
    /// <summary>One tag per row: the slot if there is one, else the part kind.</summary>
    public string SlotBadge => !string.IsNullOrWhiteSpace(Piece.Slot) ? Piece.Slot! : (Piece.Kind ?? "part");

    /// <summary>The attachment bone shown next to the label, or null for anything that simply rides with the model.</summary>
    public string? Bone => Piece.Attached ? Piece.Bone : null;
    /// <summary>
    /// The note wins over the count. The count uses the current culture's grouping, so 12345 shows
    /// as "12,345 triangles" under en-US.
    /// </summary>
    public string? Where => Piece.Note ?? $"{Piece.Triangles:#,0} triangles";
    public int Triangles => Piece.Triangles;
    /// <summary>The triangle count as a label.</summary>
    public string TrianglesText => $"{Piece.Triangles:#,0} triangles";
    public string SubtitleText => string.IsNullOrEmpty(Piece.SlotDescription)
        ? $"{Piece.Triangles:#,0} triangles"
        : Piece.SlotDescription + $" · {Piece.Triangles:#,0} triangles";
    /// <summary>
    /// Matches "wheels" in either Kind or Id, ignoring case. Everything else gets the car icon.
    /// </summary>
    public string IconSymbol => string.Equals(Kind, "wheels", StringComparison.OrdinalIgnoreCase)
        || Id.Equals("wheels", StringComparison.OrdinalIgnoreCase) ? "⚙\uFE0F" : "🚗";
    // Dimmed eye while switched off; full-brightness eye while switched on.
    public double EyeOpacity => IsOn ? 1 : 0.35;
    public string EyeColor => IsOn ? "#E2E8F0" : "#64748B";

    [RelayCommand]
    private void Toggle() => IsOn = !IsOn;

    public PreviewPieceViewModel(PreviewPiece piece, Action<PreviewPieceViewModel> changed)
    {
        Piece = piece;
        _changed = changed;
        // Sets the field directly, so building a row never fires the owner callback.
        _isOn = piece.DefaultVisible;
    }

    /// <summary>Switched on/off by the checkbox (or the eye button); asks the owner to re-sync the rest of the UI.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EyeOpacity), nameof(EyeColor))]
    private bool _isOn;

    /// <summary>
    /// Fires for every change, including ones made by the owner's exclusion pass.
    /// </summary>
    partial void OnIsOnChanged(bool value) => _changed(this);
}
