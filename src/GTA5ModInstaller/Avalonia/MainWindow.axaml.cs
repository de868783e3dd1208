/*
 * Hosts the application's main window and connects its view models and services to named overlay
 * controls from the XAML name scope. The service constructor binds the main view model as data
 * context and sends dialog requests, archive password prompts and license logout notices to those
 * overlays. It also subscribes to tab, language and relogin events. On load it starts the
 * dashboard game watcher and runs the splash sequence: locate the game, check the stored session,
 * then either enter directly or show the login overlay, and finally initialize the main view model
 * and schedule a delayed update check. Dropped files with an accepted extension go to the OIV
 * installer view model.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.Avalonia.Views.Overlays;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.ViewModels;

namespace GTA5ModInstaller.Avalonia
{
    /// <summary>
    /// Both constructors run InitializeComponent first. The parameterless one leaves every service
    /// field null and wires no events, which is why most handlers below check their dependencies
    /// for null.
    /// </summary>
    public class MainWindow : Window
    {
        // ── Injected services (set after InitializeComponent) ──
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// When this is null, ShowLoginOverlayAsync returns false, and both of its callers treat
        /// that as a cancelled login and exit the process.
        /// </summary>
        private readonly LoginViewModel _loginViewModel;
        private readonly IAuthService _authService;
        /// <summary>
        /// Used only during the splash sequence. A null locator skips game discovery without
        /// stopping startup.
        /// </summary>
        private readonly IGameLocator _gameLocator;
        private readonly CrashDiagnosisService _crashDiagnosticService;
        /// <summary>
        /// Sends password prompts and update notices. When its concrete type is DialogService, the
        /// constructor also installs this window's overlay methods as its handlers.
        /// </summary>
        private readonly OverlayDialogService _dialogService;
        /// <summary>
        /// A null checker disables the background update check entirely.
        /// </summary>
        private readonly IUpdateChecker _updateChecker;

        // ── Tab radio buttons ──
        internal global::Avalonia.Controls.RadioButton TabRadioButton1;
        /// <summary>
        /// Filled by InitializeComponent from the name scope. SyncTabSelection checks exactly one
        /// of these per recognised CurrentTab value, so adding a tab needs a field, a lookup and a
        /// branch there.
        /// </summary>
        internal global::Avalonia.Controls.RadioButton TabRadioButton2;
        internal global::Avalonia.Controls.RadioButton TabRadioButton3;
        internal global::Avalonia.Controls.RadioButton TabRadioButton4;
        internal global::Avalonia.Controls.RadioButton TabRadioButton5;
        internal global::Avalonia.Controls.RadioButton TabRadioButton6;
        internal global::Avalonia.Controls.RadioButton TabRadioButton7;
        internal global::Avalonia.Controls.RadioButton TabRadioButton8;
        internal global::Avalonia.Controls.RadioButton TabRadioButton9;
        internal global::Avalonia.Controls.RadioButton TabRadioButton10;
        internal global::Avalonia.Controls.RadioButton TabRadioButton11;

        // ── Overlay controls (x:Name bindings) ──
        internal WorkstationConfirmOverlay ConfirmOverlay;
        /// <summary>
        /// These fields are filled by InitializeComponent, but the dialog methods below look each
        /// overlay up again with FindControl under the same names. Both lookups depend on the XAML
        /// names staying unchanged.
        /// </summary>
        internal WorkstationPasswordPromptOverlay PasswordPromptOverlay;
        internal WorkstationCrashDiagnosticOverlay CrashDiagnosticOverlay;
        internal WorkstationCrashHistoryOverlay CrashHistoryOverlay;
        internal WorkstationUpdateOverlay UpdateOverlay;
        internal WorkstationFreeWarningOverlay FreeWarningOverlay;
        internal WorkstationLoginOverlay LoginOverlay;
        internal WorkstationAccountBlockedOverlay AccountBlockedOverlay;
        internal WorkstationSplashOverlay SplashOverlay;

        /// <summary>
        /// Loads XAML only. No Loaded handler is attached here, so a window built this way never
        /// shows the splash, login or update flow.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls this() first so named controls exist before any handler that looks them up can
        /// run.
        /// </summary>
        public MainWindow(MainViewModel mainVm, LoginViewModel loginVm,
            IAuthService authService, IGameLocator gameLocator, OverlayDialogService dialogService,
            CrashDiagnosisService crashDiagnosticService, IUpdateChecker updateChecker)
            : this()
        {
            _mainViewModel = mainVm;
            _loginViewModel = loginVm;
            _authService = authService;
            _gameLocator = gameLocator;
            _dialogService = dialogService;
            _crashDiagnosticService = crashDiagnosticService;
            _updateChecker = updateChecker;

            // The main view model serves both as the binding source and as shared application
            // state for other view models.
            DataContext = _mainViewModel;
            // DashboardViewModel.GoToCoreMods reads the main window's data context from here.
            AppHost.Instance.State.Value = _mainViewModel;

            // Drag and Drop support for OIV files
            AddHandler(global::Avalonia.Input.DragDrop.DropEvent, MainWindow_Drop,
                global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble);

            // Wire up dialog service
            if (_dialogService is DialogService dialogHandlers)
            {
                // Runs only when the dialog service is the concrete DialogService. With another
                // implementation none of these overlays is reached through the service.
                // CopyFilesHandler is served by the account-blocked overlay.
                dialogHandlers.ConfirmDialogHandler = ShowConfirmDialogAsync;
                dialogHandlers.CopyFilesHandler = ShowLicenseBlockedDialogAsync;
                dialogHandlers.CrashReportHandler = ShowCrashDiagnosticDialogAsync;
                dialogHandlers.CrashHistoryHandler = ShowCrashHistoryAsync;
                dialogHandlers.UpdateHandler = ShowUpdateDialogAsync;
                dialogHandlers.PasswordPromptHandler = ShowPasswordPromptAsync;
            }

            // Wire up archive password prompt
            ArchiveExtractor.PasswordPrompt = ResolvePasswordAsync;

            // Wire up license logout
            if (_authService != null)
            {
                // The callback's two strings are used as a title and a support email. The hardware
                // ID shown beside them is read from the current session when the overlay opens.
                _authService.AddDownloadProgressHandler(new global::System.Action<string, string>(LicenseService_LicenseLoggedOut));
            }

            // Listen for CurrentTab changes to update tab RadioButtons
            _mainViewModel.PropertyChanged += MainViewModel_PropertyChanged;

            // Subscribe to language changes for badge refresh
            GTA5ModInstaller.Localization.L.Changed += OnLanguageChanged;

            // Handle relogin request - show login overlay again
            _mainViewModel.RequestRelogin += async () =>
            {
                // A false result, from a cancelled login or a missing overlay or login view model,
                // ends the process with exit code 0. Any free-tier warning is awaited before the
                // token display refreshes.
                var showResult = await ShowLoginOverlayAsync();
                if (!showResult)
                {
                    System.Environment.Exit(0); // User cancelled login
                    return;
                }

                // Show free mode warning if needed
                if (_authService?.GetCurrentSession().Tier == LicenseTier.Free)
                {
                    var warningOverlay = this.FindControl<WorkstationFreeWarningOverlay>(BindingMetadata.Messages.lgc());
                    if (warningOverlay != null)
                        await warningOverlay.ShowAndWaitAsync();
                }

                // Runs last so the display reflects the session produced by the new login.
                _mainViewModel.UpdateTokenDisplay();
            };

            // Subscribed only here, so the game watcher and the splash sequence start only for
            // windows built with services. Closed stops the watcher again.
            Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
        }

        // ── Window chrome ──
        private void TitleBar_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Only a left-button press starts a window drag, and BeginMoveDrag needs this pressed
            // event to do it.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ThemeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ThemeManager.ToggleTheme();
        }

        private void LanguageToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DataContext to null and then back forces every binding to re-evaluate with
            // the new language. Assigning the same object directly would not count as a change.
            GTA5ModInstaller.Localization.L.ToggleLanguage();
            object context = DataContext;
            DataContext = null;
            DataContext = context;
        }

        // ── Dropped OIV files or archives ──
        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            // The handler is registered for both direct and bubbling routes, so a drop already
            // consumed by a child control is ignored here.
            if (e.Handled) return;

            // Any exception while inspecting the drop is discarded, and the drop stays unhandled.
            try
            {
                if (e.DataTransfer != null)
                {
                    var files = global::Avalonia.Input.DataTransferExtensions.TryGetFiles(e.DataTransfer);
                    if (files != null && files.Length != 0)
                    {
                        // Only the first dropped item is used; any others are ignored.
                        string filePath = files[0].Path.LocalPath;
                        // The existence check rejects empty paths and items that are not existing
                        // local files.
                        if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                        {
                            // The extension is lower-cased before it is compared with the three
                            // accepted extensions.
                            string extension = System.IO.Path.GetExtension(filePath).ToLowerInvariant();
                            bool isSupported = extension == BindingMetadata.Messages.kzn()
                                || extension == BindingMetadata.Messages.lfh()
                                || extension == BindingMetadata.Messages.lfi();

                            if (isSupported && _mainViewModel != null)
                            {
                                // The tab switches first and IsBusy is set before processing
                                // starts, so the installer tab is visible and busy while work
                                // proceeds. The status text inserts only the file name, not the
                                // full path.
                                _mainViewModel.CurrentTab = BindingMetadata.Messages.lfj();
                                _mainViewModel.OivInstallerVM.IsBusy = true;
                                _mainViewModel.OivInstallerVM.StatusMessage = string.Format(
                                    GTA5ModInstaller.Localization.L.Tr(BindingMetadata.Messages.lfk(), BindingMetadata.Messages.lfl()),
                                    System.IO.Path.GetFileName(filePath));
                                // The returned task is not awaited, so the handler marks the drop
                                // handled and returns at once. The surrounding catch sees only
                                // exceptions thrown before that task's first await.
                                _mainViewModel.OivInstallerVM.ProcessIncomingOivFileOrArchiveAsync(filePath);
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The result is the overlay's answer for the given config.
        /// </summary>
        private async Task<bool> ShowConfirmDialogAsync(ModernConfirmDialogConfig config)
        {
            var confirmOverlay = this.FindControl<WorkstationConfirmOverlay>(BindingMetadata.Messages.lfx());
            if (confirmOverlay != null)
            {
                return await confirmOverlay.ShowAndWaitAsync(config);
            }
            // Fallback - auto confirm if no overlay
            return true;
        }

        private async Task ShowLicenseBlockedDialogAsync(string title, string hwid, string supportEmail)
        {
            // When called from another thread, it re-enters itself on the UI thread and awaits
            // that call, so the overlay is always touched on the UI thread.
            if (!global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                await global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => ShowLicenseBlockedDialogAsync(title, hwid, supportEmail));
                return;
            }
            var overlay = this.FindControl<WorkstationAccountBlockedOverlay>(BindingMetadata.Messages.lge());
            if (overlay != null)
                await overlay.ShowAndWaitAsync(title, hwid, supportEmail);
        }

        /// <summary>
        /// With no overlay found, the task completes at once without showing anything. The same
        /// holds for the crash-history and update methods.
        /// </summary>
        private async Task ShowCrashDiagnosticDialogAsync(CrashDiagnosticResult diagnostic, string path)
        {
            var overlay = this.FindControl<WorkstationCrashDiagnosticOverlay>(BindingMetadata.Messages.lfz());
            if (overlay != null) await overlay.ShowAndWaitAsync(diagnostic, path);
        }

        private async Task ShowCrashHistoryAsync(string path)
        {
            var overlay = this.FindControl<WorkstationCrashHistoryOverlay>(BindingMetadata.Messages.lga());
            if (overlay != null) await overlay.ShowAndWaitAsync(path);
        }

        private async Task ShowUpdateDialogAsync(UpdateInfo updateInfo)
        {
            var overlay = this.FindControl<WorkstationUpdateOverlay>(BindingMetadata.Messages.lgb());
            if (overlay != null)
            {
                await overlay.ShowAndWaitAsync(updateInfo);
            }
        }

        private async Task<string> ShowPasswordPromptAsync(string message, string errorMsg)
        {
            // Marshals to the UI thread the same way, returning the string produced there.
            if (!global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                return await global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    ShowPasswordPromptAsync(message, errorMsg));
            }
            var overlay = this.FindControl<WorkstationPasswordPromptOverlay>(BindingMetadata.Messages.lfy());
            if (overlay != null)
            {
                return await overlay.ShowAndWaitAsync(message, errorMsg);
            }
            // Returned when the overlay cannot be found.
            return null;
        }

        /// <summary>
        /// Installed as the static ArchiveExtractor.PasswordPrompt, so archive extraction asks for
        /// passwords through the dialog service rather than directly through an overlay.
        /// </summary>
        private async Task<string> ResolvePasswordAsync(string s, string err)
        {
            if (_dialogService == null)
            {
                return null;
            }
            return await _dialogService.PromptForPassword(s, err);
        }

        private void LicenseService_LicenseLoggedOut(string title, string supportEmail)
        {
            // Invoke runs the async lambda synchronously on the UI thread only up to its first
            // await and then returns its Task. The caller is therefore not blocked while the
            // overlay stays open.
            global::Avalonia.Threading.Dispatcher.UIThread.Invoke<Task>(async () =>
            {
                var overlay = this.FindControl<WorkstationAccountBlockedOverlay>(BindingMetadata.Messages.lge());
                if (overlay != null)
                {
                    await overlay.ShowAndWaitAsync(title, _authService.GetCurrentSession().Hwid, supportEmail);
                }
            });
        }

        // ── Login overlay ──
        private async Task<bool> ShowLoginOverlayAsync()
        {
            // The overlay is looked up on every call.
            var loginOverlay = this.FindControl<WorkstationLoginOverlay>(BindingMetadata.Messages.lgd());
            if (_loginViewModel == null || loginOverlay == null)
                return false;

            loginOverlay.DataContext = _loginViewModel;

            // The completion source finishes when the login view model calls RequestClose,
            // carrying its DialogResult. Extra calls are ignored by TrySetResult. Each call
            // replaces RequestClose, so only the latest wait can be completed.
            var tcs = new TaskCompletionSource<bool>();
            _loginViewModel.RequestClose = () => tcs.TrySetResult(_loginViewModel.DialogResult);

            // The result is read between fade-in and fade-out, so the overlay finishes fading out
            // before the caller continues.
            await loginOverlay.FadeInAsync(350);
            var result = await tcs.Task;
            await loginOverlay.FadeOutAsync(300);
            return result;
        }

        // ── Splash overlay (startup sequence) ──
        private async Task ShowSplashOverlayAsync()
        {
            // Both overlays are resolved up front and reused in either branch below.
            var splash = this.FindControl<WorkstationSplashOverlay>(BindingMetadata.Messages.lgf());
            var freeWarn = this.FindControl<WorkstationFreeWarningOverlay>(BindingMetadata.Messages.lgc());

            // Without a splash overlay or a main view model nothing happens: no login is shown and
            // the view model is not initialized.
            if (splash == null || _mainViewModel == null) return;

            // Progress advances through 25, 60, 88 and finally 100 as each startup stage
            // completes.
            await splash.UpdateProgressAsync(25, GTA5ModInstaller.Localization.L.Tr(BindingMetadata.Messages.nly(), BindingMetadata.Messages.nlz()), BindingMetadata.Messages.nma(), 500);

            try
            {
                // A failure in game discovery is discarded, and the splash continues with the
                // session check.
                if (_gameLocator != null) await _gameLocator.FindInstallationsAsync(false);
            }
            catch
            {
            }

            await splash.UpdateProgressAsync(60, GTA5ModInstaller.Localization.L.Tr(BindingMetadata.Messages.nmb(), BindingMetadata.Messages.nmc()), BindingMetadata.Messages.nmd(), 600);

            var sessionValid = false;

            // Check whether the stored session is still valid
            try
            {
                // The boolean from this call is treated as session validity. An exception leaves
                // it false, which leads to the login branch.
                if (_authService != null) sessionValid = await _authService.SignOutAsync();
            }
            catch
            {
            }

            await splash.UpdateProgressAsync(88, GTA5ModInstaller.Localization.L.Tr(BindingMetadata.Messages.nme(), BindingMetadata.Messages.nmf()), BindingMetadata.Messages.nmg(), 600);

            // Skip login if user is already authenticated
            if (sessionValid && _authService != null && _authService.GetCurrentSession().IsAuthenticated)
            {
                // The greeting is formatted with the current session's email.
                await splash.UpdateProgressAsync(100, string.Format(GTA5ModInstaller.Localization.L.Tr(BindingMetadata.Messages.nmh(), BindingMetadata.Messages.nmi()), _authService.GetCurrentSession().Email), BindingMetadata.Messages.nmj(), 600);
                await splash.FadeOutAsync(350);

                // Show free mode warning if needed
                if (_authService.GetCurrentSession().Tier == LicenseTier.Free)
                {
                    if (freeWarn != null) await freeWarn.ShowAndWaitAsync();
                }

                // Initialization and the update check run only after the splash is gone and any
                // free-tier warning has been dismissed. The login branch keeps the same order.
                await _mainViewModel.InitializeAsync();
                StartBackgroundUpdateCheck();
            }
            else
            {
                // If the account-blocked overlay is showing, only dismiss the splash
                var blockedOverlay = this.FindControl<WorkstationAccountBlockedOverlay>(BindingMetadata.Messages.lge());
                // If the account-blocked overlay is already visible, the splash just fades out.
                // Login, InitializeAsync and the update check are all skipped in this case.
                if (blockedOverlay != null && blockedOverlay.IsVisible)
                {
                    await splash.FadeOutAsync(200);
                }
                else
                {
                    await splash.UpdateProgressAsync(100, GTA5ModInstaller.Localization.L.Tr(BindingMetadata.Messages.nmk(), BindingMetadata.Messages.nml()), BindingMetadata.Messages.nmm(), 400);
                    await splash.FadeOutAsync(300);

                    // Cancelling here exits the process, just as a cancelled relogin does.
                    var loginResult = await ShowLoginOverlayAsync();
                    if (!loginResult)
                    {
                        System.Environment.Exit(0); // User cancelled login
                        return;
                    }

                    // Show free mode warning if needed
                    if (_authService != null && _authService.GetCurrentSession().Tier == LicenseTier.Free)
                    {
                        if (freeWarn != null) await freeWarn.ShowAndWaitAsync();
                    }

                    await _mainViewModel.InitializeAsync();
                    StartBackgroundUpdateCheck();
                }
            }
        }

        private void StartBackgroundUpdateCheck()
        {
            // Both are needed: the checker finds updates and the dialog service displays them.
            if (_updateChecker == null || _dialogService == null)
            {
                return;
            }
            // Runs on the thread pool and is not awaited, so the splash sequence finishes without
            // waiting for the delay or the network check.
            Task.Run(CheckForUpdatesInBackgroundAsync);
        }

        private void MainViewModel_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs a)
        {
            // Reacts only to the CurrentTab property name. The synchronous Invoke lets the view
            // model raise the change from any thread.
            if (a.PropertyName == BindingMetadata.Messages.kgo())
            {
                global::Avalonia.Threading.Dispatcher.UIThread.Invoke(SyncTabSelection);
            }
        }

        // ── Update tab RadioButtons when CurrentTab changes ──
        private void SyncTabSelection()
        {
            var tab = _mainViewModel.CurrentTab;
            // A null or unrecognised tab value leaves the previously checked button as it is.
            if (tab == null) return;

            // Dropping a file sets CurrentTab to the same value compared here for TabRadioButton4,
            // so the fourth button becomes checked.
            if (tab == BindingMetadata.Messages.lgg()) TabRadioButton1.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgh()) TabRadioButton2.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgj()) TabRadioButton3.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lfj()) TabRadioButton4.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgk()) TabRadioButton5.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgn()) TabRadioButton6.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgl()) TabRadioButton7.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgo()) TabRadioButton8.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgp()) TabRadioButton9.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgm()) TabRadioButton10.IsChecked = true;
            else if (tab == BindingMetadata.Messages.lgi()) TabRadioButton11.IsChecked = true;
        }

        // ── Language changed: force UI refresh so child controls adopt new language ──
        private void OnLanguageChanged()
        {
            global::Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                // Force GameStatusBadge to regenerate by toggling its value
                if (_mainViewModel != null)
                {
                    // The intermediate empty string makes the final assignment a change from a
                    // different value, so anything bound to the badge receives the restored text
                    // and rebuilds it in the new language.
                    string tmp = _mainViewModel.GameStatusBadge;
                    _mainViewModel.GameStatusBadge = string.Empty;
                    _mainViewModel.GameStatusBadge = tmp;
                }
            });
        }

        private async void MainWindow_Loaded(object s, RoutedEventArgs a)
        {
            // The game watcher starts before the splash sequence is awaited. As an async void
            // handler, this method lets Loaded return while the splash runs.
            _mainViewModel?.DashboardVM?.StartGameWatcher();
            await ShowSplashOverlayAsync();
        }

        private void MainWindow_Closed(object s, EventArgs a)
        {
            // Stops the watcher that MainWindow_Loaded started.
            _mainViewModel?.DashboardVM?.StopGameWatcher();
        }

        // ── Background update check (runs after 3s delay) ──
        private async Task CheckForUpdatesInBackgroundAsync()
        {
            try
            {
                // Waits 3000 milliseconds before checking, so the check starts after the window
                // has settled.
                await Task.Delay(3000);
                // A null result means no update is available and nothing is shown.
                var updateInfo = await _updateChecker.CheckForUpdatesAsync();
                if (updateInfo != null)
                {
                    // The update is shown through the dialog service on the UI thread because this
                    // method runs on a pool thread. Any exception from the check or the dialog is
                    // discarded.
                    await global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        _dialogService.ShowUpdate(updateInfo));
                }
            }
            catch
            {
            }
        }

        // ════════════════════════════════════════════════════════
        //  INITIALIZE COMPONENT (code-generated by Avalonia)
        // ════════════════════════════════════════════════════════
        [global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            global::Avalonia.Controls.INameScope __scope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope(this);
            TabRadioButton1 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfm());
            TabRadioButton2 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfn());
            TabRadioButton3 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfo());
            TabRadioButton4 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfp());
            TabRadioButton5 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfq());
            TabRadioButton6 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfr());
            TabRadioButton7 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfs());
            TabRadioButton8 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lft());
            TabRadioButton9 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfu());
            TabRadioButton10 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfv());
            TabRadioButton11 = __scope == null ? default(global::Avalonia.Controls.RadioButton) : global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.RadioButton>(__scope, BindingMetadata.Messages.lfw());
            ConfirmOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationConfirmOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationConfirmOverlay>(__scope, BindingMetadata.Messages.lfx());
            PasswordPromptOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationPasswordPromptOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationPasswordPromptOverlay>(__scope, BindingMetadata.Messages.lfy());
            CrashDiagnosticOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationCrashDiagnosticOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationCrashDiagnosticOverlay>(__scope, BindingMetadata.Messages.lfz());
            CrashHistoryOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationCrashHistoryOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationCrashHistoryOverlay>(__scope, BindingMetadata.Messages.lga());
            UpdateOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationUpdateOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationUpdateOverlay>(__scope, BindingMetadata.Messages.lgb());
            FreeWarningOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationFreeWarningOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationFreeWarningOverlay>(__scope, BindingMetadata.Messages.lgc());
            LoginOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationLoginOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationLoginOverlay>(__scope, BindingMetadata.Messages.lgd());
            AccountBlockedOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationAccountBlockedOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationAccountBlockedOverlay>(__scope, BindingMetadata.Messages.lge());
            SplashOverlay = __scope == null ? default(global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationSplashOverlay) : global::Avalonia.Controls.NameScopeExtensions.Find<global::GTA5ModInstaller.Avalonia.Views.Overlays.WorkstationSplashOverlay>(__scope, BindingMetadata.Messages.lgf());
        }
    }
}
