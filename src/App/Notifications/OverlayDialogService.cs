using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// The in-window overlay dialogs (confirm, password prompt, crash report and history, update,
/// account blocked) that the view models ask for; the main window supplies the overlays.
/// </summary>
public abstract class OverlayDialogService
{
    public abstract Task<string?> PromptForPassword(string prompt, string? errorMessage = null);
    public abstract Task<bool> Confirm(ModernConfirmDialogConfig config);
    public abstract Task CopyFiles(string source, string destination, string mode);
    public abstract Task ReportCrash(CrashDiagnosticResult diagResult, string? gamePath);
    public abstract Task ShowCrashHistory(string? gamePath);
    public abstract Task ShowUpdate(UpdateInfo updateInfo);
}
