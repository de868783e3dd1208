/*
 * Forwards each dialog request from the base overlay service to a delegate that the UI layer
 * assigns through the public handler properties. Every override checks its own handler: when it is
 * null the call does nothing, or returns null or false. Otherwise it calls the handler directly on
 * the dispatcher thread, or marshals the call onto it from other threads. Handlers must be
 * assigned before the matching method is used.
 */
using System;
using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;

namespace Bindings
{
    /// <summary>
    /// Service for handling dialog windows using Avalonia.
    /// Handlers are invoked on the UI thread when called from another thread.
    /// </summary>
    public class DialogService : OverlayDialogService
    {
        /// <summary>
        /// Resolves to true when the user confirms. If it is left null, Confirm answers false, so a
        /// missing handler acts as a refusal.
        /// </summary>
        public Func<ModernConfirmDialogConfig, Task<bool>>? ConfirmDialogHandler { get; set; }

        public Func<string, string, string, Task>? CopyFilesHandler { get; set; }

        public Func<CrashDiagnosticResult, string?, Task>? CrashReportHandler { get; set; }

        public Func<string?, Task>? CrashHistoryHandler { get; set; }

        public Func<UpdateInfo, Task>? UpdateHandler { get; set; }

        /// <summary>
        /// Receives the prompt and an optional error message to show with it, and resolves to the
        /// entered text or null.
        /// </summary>
        public Func<string, string?, Task<string?>>? PasswordPromptHandler { get; set; }

        public override async Task<string?> PromptForPassword(string prompt, string? errorMessage = null)
        {
            if (PasswordPromptHandler != null)
            {
                var dispatcher = AppHost.Instance?.Dispatcher;
                // When no dispatcher exists, or the caller already has access to it, the handler
                // runs on the current thread.
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    // InvokeAsync returns an operation whose TypedTask wraps the handler's own
                    // Task inside another Task. Unwrap makes the await wait for the dialog's
                    // result rather than only for the handler to be started.
                    return await dispatcher.InvokeAsync(() => PasswordPromptHandler(prompt, errorMessage)).TypedTask.Unwrap();
                }
                return await PasswordPromptHandler(prompt, errorMessage);
            }
            // Callers cannot tell this case apart from a handler that itself returns null.
            return null;
        }

        /// <summary>
        /// Shows a modern styled confirmation dialog.
        /// </summary>
        public override async Task<bool> Confirm(ModernConfirmDialogConfig config)
        {
            if (ConfirmDialogHandler != null)
            {
                var dispatcher = AppHost.Instance?.Dispatcher;
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    return await dispatcher.InvokeAsync(() => ConfirmDialogHandler(config)).TypedTask.Unwrap();
                }
                return await ConfirmDialogHandler(config);
            }
            return false;
        }

        /// <summary>
        /// The mode string is passed through unchanged, so its meaning is decided by the handler.
        /// </summary>
        public override async Task CopyFiles(string source, string destination, string mode)
        {
            if (CopyFilesHandler != null)
            {
                var dispatcher = AppHost.Instance?.Dispatcher;
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    await dispatcher.InvokeAsync(() => CopyFilesHandler(source, destination, mode)).TypedTask.Unwrap();
                    // Returning here skips the direct call below, so the handler runs once per
                    // request.
                    return;
                }
                await CopyFilesHandler(source, destination, mode);
            }
        }

        /// <summary>
        /// Shows the crash diagnostic dialog.
        /// </summary>
        public override async Task ReportCrash(CrashDiagnosticResult diagResult, string? gamePath)
        {
            if (CrashReportHandler != null)
            {
                var dispatcher = AppHost.Instance?.Dispatcher;
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    await dispatcher.InvokeAsync(() => CrashReportHandler(diagResult, gamePath)).TypedTask.Unwrap();
                    return;
                }
                await CrashReportHandler(diagResult, gamePath);
            }
        }

        /// <summary>
        /// With no handler set, the returned Task completes without showing anything.
        /// </summary>
        public override async Task ShowCrashHistory(string? gamePath)
        {
            if (CrashHistoryHandler != null)
            {
                var dispatcher = AppHost.Instance?.Dispatcher;
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    await dispatcher.InvokeAsync(() => CrashHistoryHandler(gamePath)).TypedTask.Unwrap();
                    return;
                }
                await CrashHistoryHandler(gamePath);
            }
        }

        /// <summary>
        /// Shows the update dialog.
        /// </summary>
        public override async Task ShowUpdate(UpdateInfo updateInfo)
        {
            // When UpdateHandler is unset, ShowUpdate completes without showing anything.
            if (UpdateHandler != null)
            {
                var dispatcher = AppHost.Instance?.Dispatcher;
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    await dispatcher.InvokeAsync(() => UpdateHandler(updateInfo)).TypedTask.Unwrap();
                    return;
                }
                await UpdateHandler(updateInfo);
            }
        }
    }
}
