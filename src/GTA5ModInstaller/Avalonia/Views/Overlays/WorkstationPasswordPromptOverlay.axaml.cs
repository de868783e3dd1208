using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace GTA5ModInstaller.Avalonia.Views.Overlays;

/// <summary>
/// Modal overlay that asks the user for the password of an encrypted archive. Usage:
///
///     var pwd = await _passwordOverlay.ShowAndWaitAsync("Example_Mod_V1_Encrypted.rar");
///     if (pwd is null) { /* user cancelled */ return; }
///     // use pwd to open the archive
///
/// The overlay is single-use per call: re-call <see cref="ShowAndWaitAsync"/> for each
/// archive that needs a password. The password is masked by default with an eye toggle
/// to reveal it.
/// </summary>
public partial class WorkstationPasswordPromptOverlay : UserControl
{
    private TaskCompletionSource<string?>? _tcs;
    private TextBlock? _txtArchiveFileName;
    private Border? _borderError;
    private TextBlock? _txtErrorMessage;
    private TextBox? _txtPassword;
    private TextBlock? _txtEyeIcon;
    private bool _isPasswordMasked = true;

    public WorkstationPasswordPromptOverlay()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        _txtArchiveFileName = this.FindControl<TextBlock>("TxtArchiveFileName");
        _borderError = this.FindControl<Border>("BorderError");
        _txtErrorMessage = this.FindControl<TextBlock>("TxtErrorMessage");
        _txtPassword = this.FindControl<TextBox>("TxtPassword");
        _txtEyeIcon = this.FindControl<TextBlock>("TxtEyeIcon");
    }

    /// <summary>
    /// Shows the overlay and awaits the user's input.
    /// </summary>
    /// <param name="archiveFileName">File name shown in the prompt header (no path).</param>
    /// <param name="errorMessage">Optional inline error (e.g. "Wrong password. Try again.").</param>
    /// <returns>The entered password, or null if the user cancelled.</returns>
    public async Task<string?> ShowAndWaitAsync(string archiveFileName, string? errorMessage = null)
    {
        // Each call gets a fresh completion source, and Submit and Cancel complete whichever call
        // is current.
        _tcs = new TaskCompletionSource<string?>();

        if (_txtArchiveFileName != null)
            _txtArchiveFileName.Text = archiveFileName;

        if (_borderError != null)
        {
            // The error banner is hidden for a null or blank message, so an error from an earlier
            // call does not carry over.
            _borderError.IsVisible = !string.IsNullOrWhiteSpace(errorMessage);
            if (_txtErrorMessage != null && !string.IsNullOrWhiteSpace(errorMessage))
                _txtErrorMessage.Text = errorMessage;
        }

        // Reset password field for each invocation
        if (_txtPassword != null)
        {
            _txtPassword.Text = string.Empty;
            // Masking is restored on every call, so a password revealed in a previous prompt
            // starts hidden again.
            _txtPassword.PasswordChar = '●';
            _isPasswordMasked = true;
            if (_txtEyeIcon != null) _txtEyeIcon.Text = "👁️";
        }

        IsVisible = true;

        // Focus the password field after layout settles
        Dispatcher.UIThread.Post(() => _txtPassword?.Focus(), DispatcherPriority.Input);

        // The overlay stays visible until Submit or Cancel completes the task, and it is hidden on
        // both paths.
        var result = await _tcs.Task;
        IsVisible = false;
        return result;
    }

    // ---------------------------------------------------------------------
    // Event handlers
    // ---------------------------------------------------------------------

    private void BtnToggleReveal_Click(object? sender, RoutedEventArgs e)
    {
        if (_txtPassword == null) return;
        _isPasswordMasked = !_isPasswordMasked;
        // A PasswordChar of '\0' turns masking off and shows the plain text.
        _txtPassword.PasswordChar = _isPasswordMasked ? '●' : '\0';
        if (_txtEyeIcon != null)
            _txtEyeIcon.Text = _isPasswordMasked ? "👁️" : "🙈";
    }

    private void BtnUnlock_Click(object? sender, RoutedEventArgs e)
    {
        Submit();
    }

    private void BtnCancel_Click(object? sender, RoutedEventArgs e)
    {
        Cancel();
    }

    private void TxtPassword_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Marked handled so the key does not also reach handlers further up the tree.
            e.Handled = true;
            Submit();
        }
        else if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Cancel();
        }
    }

    // ---------------------------------------------------------------------
    // Completion helpers
    // ---------------------------------------------------------------------

    private void Submit()
    {
        // Null text becomes an empty string, so a submit never yields null, which is reserved for
        // cancel.
        var pwd = _txtPassword?.Text ?? string.Empty;
        // TrySetResult ignores any click or key after the first completion.
        _tcs?.TrySetResult(pwd);
    }

    private void Cancel()
    {
        _tcs?.TrySetResult(null);
    }
}
