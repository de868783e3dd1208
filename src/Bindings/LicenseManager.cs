/*
 * Holds the installer's in-memory user session and connects it to an AuthService backend and to a
 * few local files. Sign-in, refresh and restore calls copy server results into the shared session
 * object. They then persist it through AuthService.SaveSession and raise the session and token
 * handlers. A one-second UiTimer turns the session's expiry into two countdown strings and raises
 * the tick handler. Free-tier use is metered by a token count: ReloadLicense resets it to 5 once
 * per calendar day, CheckFeatureAccess spends one, and the feedback and referral paths add 2 and
 * 3. Per-tier branding is read from signed, encrypted files next to the executable, which are
 * generated when missing.
 */
using App.Notifications;
using GTA5ModInstaller.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Messages = BindingMetadata.Messages;

namespace Bindings
{
    /// <summary>
    /// Implements IAuthService. Callers read state through getter methods and subscribe through
    /// Add/Remove handler pairs that each target one private delegate field.
    /// </summary>
    public class LicenseManager : IAuthService
    {
        private readonly ILogger logger;
        private readonly AuthService authService;
        /// <summary>
        /// Created and started in the constructor; each one-second tick runs OnTimerTick.
        /// </summary>
        private readonly UiTimer uiTimer;

        // Security Configs SHA256
        private static readonly byte[] PayloadKey = SHA256.HashData(Encoding.UTF8.GetBytes(Messages.mcp()));
        /// <summary>
        /// SHA-256 of a message string yields exactly 32 bytes, which gives an AES-256 key for the
        /// payload and an HMAC key for the signature. Both are static and computed once, so
        /// BuildSignedPayload and TryLoadBranding always share the same pair.
        /// </summary>
        private static readonly byte[] SignatureKey = SHA256.HashData(Encoding.UTF8.GetBytes(Messages.mcq()));

        /// <summary>
        /// Every method reads and mutates this one object through GetCurrentSession, changing
        /// fields in place. Only the constructor replaces it, so a reference a caller obtained
        /// keeps seeing later updates.
        /// </summary>
        private GTA5ModInstaller.Models.UserSession currentSession;
        public GTA5ModInstaller.Models.UserSession GetCurrentSession() => currentSession;
        private void SetCurrentSession(GTA5ModInstaller.Models.UserSession value) => currentSession = value;

        private Action sessionChanged;
        /// <summary>
        /// Lock-free subscribe: read the current delegate, combine, then CompareExchange. If
        /// another thread swapped the field in between, the compare fails and the loop retries, so
        /// concurrent subscriptions are not lost. This pair feeds sessionChanged, which fires after
        /// sign-in, refresh, tier changes and branding edits.
        /// </summary>
        public void AddAccountLockedHandler(Action handler) { Action current, updated; do { current = sessionChanged; updated = (Action)Delegate.Combine(current, handler); } while (current != Interlocked.CompareExchange(ref sessionChanged, updated, current)); }
        /// <summary>
        /// Mirror of the add loop; Delegate.Remove of a handler that was never added returns the
        /// list unchanged.
        /// </summary>
        public void RemoveAccountLockedHandler(Action handler) { Action current, updated; do { current = sessionChanged; updated = (Action)Delegate.Remove(current, handler); } while (current != Interlocked.CompareExchange(ref sessionChanged, updated, current)); }

        /// <summary>
        /// Text behind GetDisplayName. While a session is live it holds total hours, minutes and
        /// seconds left; otherwise it holds one of the fixed messages set in OnTimerTick.
        /// </summary>
        private string shortCountdown = Messages.lzn();
        public string GetDisplayName() => shortCountdown;
        private void SetDisplayName(string value) => shortCountdown = value;

        /// <summary>
        /// Text behind GetEmail. While a session is live it holds days plus hours-of-day, minutes
        /// and seconds left; otherwise it holds a fixed message.
        /// </summary>
        private string longCountdown = Messages.lzo();
        public string GetEmail() => longCountdown;
        private void SetEmail(string value) => longCountdown = value;

        /// <summary>
        /// Time left until expiry, rewritten every tick; it is zero when unauthenticated, when
        /// there is no expiry, or once the expiry has passed.
        /// </summary>
        private TimeSpan sessionLifetime = TimeSpan.Zero;
        public TimeSpan GetSessionLifetime() => sessionLifetime;
        private void SetSessionLifetime(TimeSpan value) => sessionLifetime = value;

        private Action countdownTick;
        /// <summary>
        /// This pair targets countdownTick, which OnTimerTick raises at the end of every tick
        /// whichever branch ran.
        /// </summary>
        public void AddDownloadProgressHandler(Action handler) { Action current, updated; do { current = countdownTick; updated = (Action)Delegate.Combine(current, handler); } while (current != Interlocked.CompareExchange(ref countdownTick, updated, current)); }
        public void RemoveDownloadProgressHandler(Action handler) { Action current, updated; do { current = countdownTick; updated = (Action)Delegate.Remove(current, handler); } while (current != Interlocked.CompareExchange(ref countdownTick, updated, current)); }

        private Action<string> licenseRevoked;
        /// <summary>
        /// Overloads share a name and are told apart by delegate type; an Action&lt;string&gt;
        /// subscribes to licenseRevoked, raised from SignOutAsync with the server's plan name.
        /// </summary>
        public void AddDownloadProgressHandler(Action<string> value) { Action<string> current, updated; do { current = licenseRevoked; updated = (Action<string>)Delegate.Combine(current, value); } while (current != Interlocked.CompareExchange(ref licenseRevoked, updated, current)); }
        public void RemoveDownloadProgressHandler(Action<string> value) { Action<string> current, updated; do { current = licenseRevoked; updated = (Action<string>)Delegate.Remove(current, value); } while (current != Interlocked.CompareExchange(ref licenseRevoked, updated, current)); }

        private Action<string, string> licenseConflict;
        /// <summary>
        /// An Action&lt;string, string&gt; subscribes to licenseConflict, raised from SignOutAsync
        /// with the stored email and the server's plan name.
        /// </summary>
        public void AddDownloadProgressHandler(Action<string, string> value) { Action<string, string> current, updated; do { current = licenseConflict; updated = (Action<string, string>)Delegate.Combine(current, value); } while (current != Interlocked.CompareExchange(ref licenseConflict, updated, current)); }
        public void RemoveDownloadProgressHandler(Action<string, string> value) { Action<string, string> current, updated; do { current = licenseConflict; updated = (Action<string, string>)Delegate.Remove(current, value); } while (current != Interlocked.CompareExchange(ref licenseConflict, updated, current)); }

        /// <summary>
        /// Returns the count as last set; the Free-tier daily reset only happens when ReloadLicense
        /// runs, not when this getter is read.
        /// </summary>
        public int GetTokensRemaining() => GetCurrentSession().TokensRemaining;
        public LicenseTier GetLicenseTier() => GetCurrentSession().Tier;

        private Action<int> tokensChanged;
        /// <summary>
        /// An Action&lt;int&gt; subscribes to tokensChanged, which receives the token count after
        /// each spend, grant, reset or sign-in.
        /// </summary>
        public void AddDownloadProgressHandler(Action<int> handler) { Action<int> current, updated; do { current = tokensChanged; updated = (Action<int>)Delegate.Combine(current, handler); } while (current != Interlocked.CompareExchange(ref tokensChanged, updated, current)); }
        public void RemoveDownloadProgressHandler(Action<int> handler) { Action<int> current, updated; do { current = tokensChanged; updated = (Action<int>)Delegate.Remove(current, handler); } while (current != Interlocked.CompareExchange(ref tokensChanged, updated, current)); }

        /// <summary>
        /// Set from the server's BroadcastNotice and PersonalReward on sign-in, refresh or restore,
        /// and by RefreshBrandingAsync; they stay null until one of those succeeds.
        /// </summary>
        public NoticeInfo PrimaryBranding { get; private set; }
        public NoticeInfo SecondaryBranding { get; private set; }

        // Client-side blacklist
        private readonly HashSet<string> blacklist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Both paths sit in an app-specific folder under the user's ApplicationData and are fixed
        /// once in the constructor.
        /// </summary>
        private readonly string blacklistPath;
        private readonly string feedbackClaimPath;

        /// <summary>
        /// Order matters here. The paths must exist before LoadBlacklist and LoadFeedbackClaimDate
        /// read them. The session must exist before SetLicenseTier writes its shop fields. The
        /// timer starts last so its first tick finds a session.
        /// </summary>
        public LicenseManager(ILogger logger, AuthService authService)
        {
            this.logger = logger;
            this.authService = authService;

            // Directory.CreateDirectory also creates any missing parent folders.
            string appData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Messages.kun());
            if (!System.IO.Directory.Exists(appData))
                System.IO.Directory.CreateDirectory(appData);
            blacklistPath = System.IO.Path.Combine(appData, Messages.lzp());
            feedbackClaimPath = System.IO.Path.Combine(appData, Messages.lzq());

            LoadBlacklist();

            // The device identifier becomes the session's Hwid. It keys every AuthService lookup
            // and is the source of the code GetServerUrl builds.
            string hwid = DeviceIdentifierProvider.GetDeviceIdentifier();

            // Default to an unauthenticated state. The user must enter their key to see status.
            SetCurrentSession(new GTA5ModInstaller.Models.UserSession {
                Hwid = hwid,
                IsAuthenticated = false,
                Role = GTA5ModInstaller.Models.UserRole.Technician,
                LastFeedbackClaimDate = LoadFeedbackClaimDate()
            });

            // Áp dụng cấu hình trình chiếu
            EnsureTemplateFiles();
            // Applies branding for whatever Tier a newly constructed session carries, since the
            // initializer above leaves Tier at its default.
            SetLicenseTier(GetCurrentSession().Tier);

            // Background mode with a one-second interval; OnTimerTick refreshes the countdown
            // strings from the session expiry.
            uiTimer = new UiTimer(TimerMode.Background);
            uiTimer.Interval = TimeSpan.FromSeconds(1);
            uiTimer.AddTickHandler(OnTimerTick);
            uiTimer.Start();
        }

        /// <summary>
        /// Returns the trimmed file text, or an empty string when the file is absent or any read
        /// error occurs; empty means no claim is recorded.
        /// </summary>
        private string LoadFeedbackClaimDate()
        {
            try
            {
                if (System.IO.File.Exists(feedbackClaimPath))
                    return System.IO.File.ReadAllText(feedbackClaimPath).Trim();
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// A null date writes an empty file. Write errors are swallowed, so the in-memory date can
        /// differ from the file afterwards.
        /// </summary>
        private void SaveFeedbackClaimDate(string date)
        {
            try
            {
                System.IO.File.WriteAllText(feedbackClaimPath, date?.Trim() ?? string.Empty);
            }
            catch { }
        }

        /// <summary>
        /// ExpireTime wins over ExpiryDate when both are set, and the remaining time is measured
        /// against local DateTime.Now.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs a)
        {
            DateTime? expiry = GetCurrentSession().ExpireTime ?? GetCurrentSession().ExpiryDate;

            if (GetCurrentSession().IsAuthenticated && expiry.HasValue)
            {
                TimeSpan remaining = expiry.Value - DateTime.Now;
                if (remaining > TimeSpan.Zero)
                {
                    SetSessionLifetime(remaining);
                    // Worked example: with 1 day, 2 h, 3 min and 4 s left, the short text carries
                    // 26 for hours (TotalHours truncated by the int cast), while the long text
                    // carries 1 for days followed by 2 for hours. Each part uses the same number
                    // format message.
                    SetDisplayName($"{((int)remaining.TotalHours).ToString(Messages.lzr())}{Messages.lzs()}{remaining.Minutes.ToString(Messages.lzr())}{Messages.lzs()}{remaining.Seconds.ToString(Messages.lzr())}");
                    SetEmail($"{remaining.Days}{Messages.lzt()}{remaining.Hours.ToString(Messages.lzr())}{Messages.lzs()}{remaining.Minutes.ToString(Messages.lzr())}{Messages.lzs()}{remaining.Seconds.ToString(Messages.lzr())}");
                }
                else
                {
                    // Expiry reached or passed: the lifetime is zeroed and both texts switch to
                    // fixed expired-state messages.
                    SetSessionLifetime(TimeSpan.Zero);
                    SetDisplayName(Messages.lzu());
                    SetEmail(Messages.lzv());
                }
            }
            else
            {
                // Not authenticated, or no expiry on the session: the values go back to the same
                // texts the fields start with.
                SetSessionLifetime(TimeSpan.Zero);
                SetDisplayName(Messages.lzn());
                SetEmail(Messages.lzo());
            }

            // Raised directly on whichever thread UiTimer ticks on; unlike token changes, it is
            // not posted through the dispatcher.
            countdownTick?.Invoke();
        }

        public string GetMachineId() => GetCurrentSession().Hwid;
        /// <summary>
        /// Returns the session's IsVip flag. CanUseFeature, CheckFeatureAccess and the feedback and
        /// referral methods treat true as unlimited and skip the token accounting.
        /// </summary>
        public bool IsOnline() => GetCurrentSession().IsVip;
        public bool IsStudio() => GetCurrentSession().IsStudio;
        /// <summary>
        /// True only when authenticated and the session does not report itself expired.
        /// </summary>
        public bool IsLicenseActive() => GetCurrentSession().IsAuthenticated && !GetCurrentSession().IsExpired;
        public string GetAppVersion() => typeof(LicenseManager).Assembly.GetName().Version?.ToString(3) ?? string.Empty;

        /// <summary>
        /// Answers without spending anything. An IsVip session gets true; otherwise it applies the
        /// daily reset first, then requires at least one token.
        /// </summary>
        public bool CanUseFeature(int amount)
        {
            if (IsOnline()) return true;
            ReloadLicense();
            return GetCurrentSession().TokensRemaining >= 1;
        }

        /// <summary>
        /// Spends one token per successful call. The new count is persisted before the UI is told,
        /// so a crash after saving cannot leave the UI ahead of storage.
        /// </summary>
        public bool CheckFeatureAccess(int amount, string featureName)
        {
            if (IsOnline())
            {
                logger.LogInfo(Messages.lzw() + featureName + Messages.lzx());
                return true;
            }

            // Lazy reset when checking before starting session
            ReloadLicense();

            // Zero or a negative count refuses access and leaves the count untouched.
            if (GetCurrentSession().TokensRemaining <= 0)
            {
                logger.LogWarning(Messages.lzy() + featureName + Messages.kni());
                return false;
            }

            // The early return above leaves at least 1 here, so the result is count minus one,
            // e.g. 3 becomes 2; Math.Max only clamps at zero.
            GetCurrentSession().TokensRemaining = Math.Max(0, GetCurrentSession().TokensRemaining - 1);
            logger.LogInfo($"{Messages.lzz()}{featureName}{Messages.maa()}{GetCurrentSession().TokensRemaining}{Messages.mab()}");

            authService.SaveSession(GetCurrentSession());

            // Posting runs tokensChanged on the UI dispatcher. If Post throws, handlers run
            // directly instead. If AppHost.Instance or its Dispatcher is null, the
            // null-conditional makes this a no-op and no notification goes out.
            try { AppHost.Instance?.Dispatcher?.Post(NotifyTokensChanged); }
            catch { tokensChanged?.Invoke(GetCurrentSession().TokensRemaining); }

            return true;
        }

        /// <summary>
        /// Daily quota reset for Free sessions only; other tiers keep whatever count they hold.
        /// </summary>
        public void ReloadLicense()
        {
            // Chỉ xóa quota cục bộ của người dùng Tier Free
            if (GetCurrentSession().Tier == LicenseTier.Free)
            {
                var today = DateTime.Today;
                // A null LastResetDate counts as never reset. Only date parts are compared, so
                // 23:59 yesterday still triggers a reset today. A LastResetDate in the future,
                // which SignInAsync can set from ExpiresAt, suppresses resets until that day has
                // passed.
                if (!GetCurrentSession().LastResetDate.HasValue || GetCurrentSession().LastResetDate.Value.Date < today)
                {
                    // The count is set to 5, not raised to 5, so a balance of 8 from earlier
                    // grants also drops to 5 on reset.
                    GetCurrentSession().TokensRemaining = 5; // Default Free tier limit
                    GetCurrentSession().HasClaimedTodayShare = false;
                    GetCurrentSession().LastResetDate = today;
                    authService.SaveSession(GetCurrentSession());
                    logger.LogSuccess($"{Messages.mac()}{today.ToString(Messages.mad())}{Messages.mae()}");

                    // If posting throws, the exception is swallowed and no tokensChanged
                    // notification is sent for the reset.
                    try { AppHost.Instance?.Dispatcher?.Post(NotifyTokensChanged); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Normalizes the Hwid by replacing one message string with another, trimming and
        /// upper-casing; a null Hwid uses a fixed fallback. It keeps the last six characters, so a
        /// 10-character value yields Substring(4). Anything shorter than six yields a fixed
        /// fallback text. The result is the prefix plus that tail.
        /// </summary>
        public string GetServerUrl()
        {
            string clean = GetCurrentSession().Hwid?.Replace(Messages.kop(), Messages.kll()).Trim().ToUpperInvariant() ?? Messages.maf();
            // Lấy 6 ký tự cuối cùng của HWID
            string fingerprintTail = clean.Length >= 6 ? clean.Substring(clean.Length - 6) : Messages.mag();
            return Messages.mah() + fingerprintTail;
        }

        /// <summary>
        /// The referral code is a further prefix placed in front of the GetServerUrl value, so both
        /// contain the same six-character tail.
        /// </summary>
        public string GetReferralCode()
        {
            string cleanMachine = GetServerUrl();
            return string.Concat(Messages.mai(), cleanMachine);
        }

        /// <summary>
        /// Returns a fixed success tuple with a fixed message.
        /// </summary>
        public (bool Success, string message) ValidateStoredToken()
        {
            return (true, Messages.maj());
        }

        /// <summary>
        /// Sends feedback to the backend and grants 2 tokens at most once per calendar day. The
        /// device code must be at least six characters after trimming. Blank feedback text is
        /// replaced by a default message.
        /// </summary>
        public async Task<(bool Success, string message)> ValidateKeyAsync(string feedbackText, string deviceCode)
        {
            feedbackText = (feedbackText ?? string.Empty).Trim();
            deviceCode = (deviceCode ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(deviceCode) || deviceCode.Length < 6)
                return (false, Messages.npf());

            if (string.IsNullOrWhiteSpace(feedbackText))
                feedbackText = Messages.npg();

            // The daily reset runs before any grant, so a first claim on a new day adds 2 on top
            // of the fresh 5.
            ReloadLicense();

            string prefix;
            // The prefix marks the sender's tier; Free sessions pick between two messages by the
            // IsVip flag.
            switch (GetCurrentSession().Tier)
            {
                case LicenseTier.VipGamer:
                    prefix = Messages.npi();
                    break;
                case LicenseTier.ProShop:
                    prefix = Messages.nph();
                    break;
                default:
                    prefix = IsOnline() ? Messages.npk() : Messages.npj();
                    break;
            }

            // Text that already starts with the marker message is sent unchanged; anything else
            // gets the tier prefix and a separator in front.
            string shareTarget = feedbackText.StartsWith(Messages.ljy()) ? feedbackText : string.Concat(prefix, Messages.npl(), feedbackText);
            // Fire-and-forget: the method does not wait for the backend, so a failed or slow send
            // affects neither the reply nor the grant and is only logged. The task reads Hwid and
            // Email from the session when it runs, not when it is queued.
            _ = Task.Run(async () =>
            {
                try
                {
                    await authService.CheckEntitlementAsync(GetCurrentSession().Hwid, GetCurrentSession().Email, shareTarget, deviceCode);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(string.Concat(Messages.own(), ex.Message));
                }
            });

            // IsVip sessions get a success reply without any daily-claim bookkeeping.
            if (IsOnline())
                return (true, Messages.npm());

            // Today's date is formatted with the same format message used for the stored claim
            // date, so string equality means a claim was already made today.
            string today = DateTime.Today.ToString(Messages.npn());
            string lastClaimed = LoadFeedbackClaimDate();

            // Either the session flag or the file's date blocks a second grant. The date is still
            // rewritten and the session saved, and a success message without tokens is returned.
            if (GetCurrentSession().HasClaimedTodayFeedback || string.Equals(lastClaimed, today, StringComparison.OrdinalIgnoreCase))
            {
                GetCurrentSession().LastFeedbackClaimDate = today;
                SaveFeedbackClaimDate(today);
                authService.SaveSession(GetCurrentSession());
                return (true, Messages.npo());
            }

            GetCurrentSession().LastFeedbackClaimDate = today;
            SaveFeedbackClaimDate(today);

            // No upper bound applies: with 3 tokens left the count becomes 5.
            GetCurrentSession().TokensRemaining += 2;
            authService.SaveSession(GetCurrentSession());

            try { AppHost.Instance?.Dispatcher?.Post(NotifyTokensChanged); }
            catch { tokensChanged?.Invoke(GetCurrentSession().TokensRemaining); }

            logger.LogSuccess($"{Messages.npp()}{GetCurrentSession().TokensRemaining}{Messages.kye()}");

            return (true, $"{Messages.npq()}{GetCurrentSession().TokensRemaining}{Messages.npr()}");
        }

        /// <summary>
        /// Redeems a referral code for 3 tokens. IsVip sessions short-circuit with success; blank
        /// codes fail. Codes are compared upper-cased and trimmed.
        /// </summary>
        public (bool Success, string message) ValidateKey(string code)
        {
            if (IsOnline())
                return (true, Messages.mak());

            if (string.IsNullOrWhiteSpace(code))
                return (false, Messages.mal());

            code = code.Trim().ToUpperInvariant();
            string myMachine = GetServerUrl();

            // A code equal to this machine's GetServerUrl value is refused.
            if (code.Equals(myMachine, StringComparison.OrdinalIgnoreCase))
                return (false, Messages.mam());

            // Past codes are kept as one delimited string, split on comma or semicolon and
            // normalized. With "AB12;cd34" stored, redeeming "CD34" matches and is rejected.
            var claimedList = (GetCurrentSession().ClaimedReferralCodes ?? Messages.kll()).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToUpperInvariant()).ToList();
            if (claimedList.Contains(code))
                return (false, Messages.man());

            claimedList.Add(code);
            // The updated list is rejoined with a single separator message, so the stored format
            // is whatever that message joins with.
            GetCurrentSession().ClaimedReferralCodes = String.Join(Messages.mao(), claimedList);

            // +3 tokens per referral code
            GetCurrentSession().TokensRemaining += 3;
            authService.SaveSession(GetCurrentSession());

            // Notify UI
            tokensChanged?.Invoke(GetCurrentSession().TokensRemaining);
            // Notification above happens directly on the calling thread, not through the
            // dispatcher.
            logger.LogSuccess($"{Messages.map()}{code}{Messages.maq()}{GetCurrentSession().TokensRemaining}{Messages.kye()}");

            return (true, $"{Messages.mar()}{code}{Messages.mas()}{GetCurrentSession().TokensRemaining}{Messages.mat()}");
        }

        /// <summary>
        /// Activates a licence key for this Hwid with a fresh GUID session token and the final
        /// argument true. A non-active result is returned unchanged and leaves the session
        /// untouched.
        /// </summary>
        public async Task<LicenseInfo> SignInAsync(string email, string licenseKey)
        {
            string sessionToken = Guid.NewGuid().ToString(Messages.kom());
            var res = await authService.ActivateAsync(licenseKey, email, GetCurrentSession().Hwid, sessionToken, true);

            if (res.IsActive)
            {
                GetCurrentSession().IsAuthenticated = true;
                GetCurrentSession().Email = email;
                GetCurrentSession().LicenseKey = licenseKey;
                // A non-empty Website value from the server replaces the locally generated token.
                GetCurrentSession().SessionToken = !string.IsNullOrEmpty(res.Website) ? res.Website : sessionToken;
                GetCurrentSession().Tier = res.Tier;
                GetCurrentSession().PlanType = res.PlanType;
                GetCurrentSession().TokensRemaining = res.SeatCount;
                GetCurrentSession().LastKnownCloudTokens = res.SeatCount;
                // With no ExpiresAt this becomes today, so the ReloadLicense below does not reset.
                // A past ExpiresAt makes the next ReloadLicense reset a Free session to 5 tokens.
                GetCurrentSession().LastResetDate = res.ExpiresAt ?? DateTime.Today;
                GetCurrentSession().IsAdminDev = res.IsTrial;
                GetCurrentSession().ExpireTime = res.RenewsAt;
                GetCurrentSession().ExpiryDate = res.RenewsAt;
                GetCurrentSession().Role = GTA5ModInstaller.Models.UserRole.Technician;
                // Load persisted feedback claim date
                GetCurrentSession().LastFeedbackClaimDate = LoadFeedbackClaimDate();
                if (!string.IsNullOrEmpty(res.DisplayName))
                    GetCurrentSession().WorkshopBranding = res.DisplayName;

                // Branding is applied before the daily reset and the save, so the saved session
                // already carries the tier's shop fields.
                SetLicenseTier(GetCurrentSession().Tier);

                ReloadLicense();
                SaveLicenseState();

                authService.SaveSession(GetCurrentSession());
                PrimaryBranding = res.BroadcastNotice;
                SecondaryBranding = res.PersonalReward;

                // Each handler call has its own try/catch, so a throwing subscriber cannot fail
                // sign-in or block the token notification.
                try { sessionChanged?.Invoke(); } catch { }
                try { tokensChanged?.Invoke(GetCurrentSession().TokensRemaining); } catch { }

                logger.LogSuccess($"{Messages.npc()}{GetCurrentSession().Tier}{Messages.npd()}{GetCurrentSession().TokensRemaining}");
            }

            return res;
        }

        /// <summary>
        /// Signs in using the Hwid alone. Email and LicenseKey are taken from the result's
        /// SupportUrl and BadgeText fields. Unlike SignInAsync it leaves ExpireTime, ExpiryDate and
        /// WorkshopBranding as they were and runs no daily reset.
        /// </summary>
        public async Task<LicenseInfo> RefreshSessionAsync()
        {
            string sessionToken = Guid.NewGuid().ToString(Messages.kom());
            var res = await authService.SignInAsync(GetCurrentSession().Hwid, sessionToken);

            if (res.IsActive)
            {
                GetCurrentSession().IsAuthenticated = true;
                GetCurrentSession().Email = res.SupportUrl;
                GetCurrentSession().LicenseKey = res.BadgeText;
                GetCurrentSession().SessionToken = !string.IsNullOrEmpty(res.Website) ? res.Website : sessionToken;
                GetCurrentSession().Tier = res.Tier;
                GetCurrentSession().PlanType = res.PlanType;
                GetCurrentSession().TokensRemaining = res.SeatCount;
                GetCurrentSession().LastKnownCloudTokens = res.SeatCount;
                GetCurrentSession().LastResetDate = res.ExpiresAt ?? DateTime.Today;
                GetCurrentSession().IsAdminDev = res.IsTrial;
                GetCurrentSession().Role = GTA5ModInstaller.Models.UserRole.Technician;
                GetCurrentSession().LastFeedbackClaimDate = LoadFeedbackClaimDate();

                SetLicenseTier(GetCurrentSession().Tier);

                SaveLicenseState();

                authService.SaveSession(GetCurrentSession());
                PrimaryBranding = res.BroadcastNotice;
                SecondaryBranding = res.PersonalReward;

                try { sessionChanged?.Invoke(); } catch { }
                try { tokensChanged?.Invoke(GetCurrentSession().TokensRemaining); } catch { }

                logger.LogSuccess($"{Messages.npe()}{GetCurrentSession().TokensRemaining}");
            }

            return res;
        }

        /// <summary>
        /// Restores the session stored for this Hwid and revalidates it with the server (final
        /// argument false). Returns true when the server confirms it, or when it declines without
        /// any of the flags checked below. Returns false when nothing usable is stored, when a
        /// flagged rejection clears the session, or when any exception occurs.
        /// </summary>
        public async Task<bool> SignOutAsync()
        {
            try
            {
                var user = await authService.LoadSessionAsync(GetCurrentSession().Hwid);
                // Only a stored session that exists, is authenticated and not expired is restored;
                // otherwise the method falls through to false.
                if (user != null && !user.IsExpired && user.IsAuthenticated)
                {
                    GetCurrentSession().Email = user.Email;
                    GetCurrentSession().LicenseKey = user.LicenseKey;
                    GetCurrentSession().SessionToken = user.SessionToken;
                    GetCurrentSession().Tier = user.Tier;
                    GetCurrentSession().PlanType = user.PlanType; // persist plantype
                    GetCurrentSession().TokensRemaining = user.TokensRemaining;
                    GetCurrentSession().LastKnownCloudTokens = user.LastKnownCloudTokens;
                    GetCurrentSession().LastResetDate = user.LastResetDate;
                    GetCurrentSession().IsAdminDev = user.IsAdminDev;
                    GetCurrentSession().ExpireTime = user.ExpireTime;
                    GetCurrentSession().ExpiryDate = user.ExpiryDate;
                    GetCurrentSession().WorkshopBranding = user.WorkshopBranding;
                    SetLicenseTier(GetCurrentSession().Tier);
                    // A stored claim date wins; when blank, the local claim file is used so a
                    // claim made before a reinstall of the session still counts.
                    GetCurrentSession().LastFeedbackClaimDate = !string.IsNullOrWhiteSpace(user.LastFeedbackClaimDate) ? user.LastFeedbackClaimDate : LoadFeedbackClaimDate();
                    GetCurrentSession().HasClaimedTodayShare = user.HasClaimedTodayShare;

                    ReloadLicense(); // Kiểm tra giới hạn theo ngày lịch

                    string sessionToken = Guid.NewGuid().ToString(Messages.kom());
                    // The server call uses the key and email from the stored copy; IsAuthenticated
                    // stays as it was until the server answers.
                    var serverRes = await authService.ActivateAsync(user.LicenseKey, user.Email, GetCurrentSession().Hwid, sessionToken, false);

                    if (serverRes.IsActive)
                    {
                        GetCurrentSession().IsAuthenticated = true;
                        GetCurrentSession().SessionToken = !string.IsNullOrEmpty(serverRes.Website) ? serverRes.Website : sessionToken;
                        GetCurrentSession().Tier = serverRes.Tier;
                        GetCurrentSession().PlanType = serverRes.PlanType;
                        GetCurrentSession().IsAdminDev = serverRes.IsTrial;
                        GetCurrentSession().ExpireTime = serverRes.RenewsAt;
                        GetCurrentSession().ExpiryDate = serverRes.RenewsAt;
                        GetCurrentSession().WorkshopBranding = serverRes.DisplayName;
                        PrimaryBranding = serverRes.BroadcastNotice;
                        SecondaryBranding = serverRes.PersonalReward;

                        var today = DateTime.Today;
                        // A reset day is one with no stored LastResetDate, a LastResetDate before
                        // today, or a server ExpiresAt date later than the stored one. For
                        // example, a stored date of today with ExpiresAt tomorrow counts as new.
                        // The third test runs only when the first is false, so .Value is not read
                        // on null.
                        bool isNewDay = !user.LastResetDate.HasValue
                            || user.LastResetDate.Value.Date < today
                            || (serverRes.ExpiresAt.HasValue && serverRes.ExpiresAt.Value.Date > user.LastResetDate.Value.Date);

                        if (GetCurrentSession().Tier == LicenseTier.Free)
                        {
                            if (isNewDay)
                            {
                                GetCurrentSession().TokensRemaining = 5;
                                GetCurrentSession().HasClaimedTodayShare = false;
                                GetCurrentSession().LastResetDate = today;
                                GetCurrentSession().LastKnownCloudTokens = 5;
                                logger.LogSuccess($"{Messages.mac()}{today.ToString(Messages.mad())}{Messages.mae()}");
                            }
                            else
                            {
                                // Same day: the stored count and flags win over the server's
                                // values, so tokens spent earlier today stay spent.
                                GetCurrentSession().TokensRemaining = user.TokensRemaining;
                                GetCurrentSession().LastResetDate = user.LastResetDate ?? today;
                                GetCurrentSession().HasClaimedTodayShare = user.HasClaimedTodayShare;
                                if (string.IsNullOrWhiteSpace(GetCurrentSession().LastFeedbackClaimDate))
                                    GetCurrentSession().LastFeedbackClaimDate = !string.IsNullOrWhiteSpace(user.LastFeedbackClaimDate) ? user.LastFeedbackClaimDate : LoadFeedbackClaimDate();
                                logger.LogInfo($"{Messages.nps()}{GetCurrentSession().TokensRemaining}{Messages.npt()}");
                            }
                        }
                        else
                        {
                            // Paid tiers get 999999 as the count, and LastResetDate moves to
                            // today.
                            GetCurrentSession().TokensRemaining = 999999;
                            GetCurrentSession().LastResetDate = today;
                            logger.LogSuccess($"{Messages.npu()}{GetCurrentSession().Tier}{Messages.npv()}");
                        }

                        SetLicenseTier(GetCurrentSession().Tier);
                        authService.SaveSession(GetCurrentSession());
                        logger.LogSuccess($"{Messages.npw()}{GetCurrentSession().Email}{Messages.npx()}{GetCurrentSession().Tier}{Messages.npd()}{GetCurrentSession().TokensRemaining}{Messages.kqe()}");
                        return true;
                    }

                    // Any of the three flags clears the stored and in-memory credentials.
                    // HasBanner raises licenseConflict, IsHighlighted raises licenseRevoked, and
                    // AllowsUpgrade alone raises neither.
                    if (serverRes.HasBanner || serverRes.IsHighlighted || serverRes.AllowsUpgrade)
                    {
                        logger.LogWarning(string.Concat(Messages.npy(), serverRes.PlanName));
                        await authService.DeleteSession();
                        GetCurrentSession().IsAuthenticated = false;
                        GetCurrentSession().Email = string.Empty;
                        GetCurrentSession().LicenseKey = string.Empty;
                        GetCurrentSession().TokensRemaining = 0;
                        if (serverRes.HasBanner)
                            licenseConflict?.Invoke(user.Email, serverRes.PlanName);
                        else if (serverRes.IsHighlighted)
                            licenseRevoked?.Invoke(serverRes.PlanName);
                        return false;
                    }

                    // Inactive without a flag: the restored local data is kept and marked
                    // authenticated.
                    logger.LogWarning(string.Concat(Messages.npz(), serverRes.PlanName, Messages.nqa()));
                    GetCurrentSession().IsAuthenticated = true;
                    SetLicenseTier(GetCurrentSession().Tier);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Fields copied before the failure stay in the session, but it is marked
                // unauthenticated.
                logger.LogWarning(string.Concat(Messages.nqb(), ex.Message));
                GetCurrentSession().IsAuthenticated = false;
            }
            return false;
        }

        /// <summary>
        /// Drops credentials and tier and asks AuthService to delete the stored session; Email,
        /// token count and role are left as they are.
        /// </summary>
        public void ClearCachedCredentials()
        {
            GetCurrentSession().IsAuthenticated = false;
            GetCurrentSession().SessionToken = string.Empty;
            GetCurrentSession().LicenseKey = string.Empty;
            GetCurrentSession().ExpireTime = null;
            GetCurrentSession().Tier = LicenseTier.Free;
            SetLicenseTier(LicenseTier.Free);
            authService.DeleteSession();
            logger.LogInfo(Messages.mau());
        }

        /// <summary>
        /// Re-runs SignInAsync with the stored email. It returns false when the key is blank, when
        /// the native call yields null or empty, or when no email is stored.
        /// </summary>
        public async Task<bool> VerifyTokenAsync(string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey)) return false;
            if (string.IsNullOrEmpty(NexusGuardNative.DerivePayloadKeyText(Messages.npb()))) return false;
            if (string.IsNullOrEmpty(GetCurrentSession().Email)) return false;

            var res = await SignInAsync(GetCurrentSession().Email, licenseKey);
            return res.IsActive;
        }

        public void SetUserRole(UserRole role)
        {
            GetCurrentSession().Role = role;
            // The log picks one of two messages depending on whether the role is Boss.
            logger.LogInfo($"{Messages.mav()}{(role == UserRole.Boss ? Messages.may() : Messages.maw())}");
        }

        /// <summary>
        /// Requires the native integrity call to return exactly 1, otherwise it refuses. A Boss
        /// role is allowed everything; otherwise only the first three listed names return true, and
        /// any unlisted name returns false.
        /// </summary>
        public bool IsUsernameTaken(string feature)
        {
            if (NexusGuardNative.VerifySystemIntegrity() != 1)
            {
                logger.LogWarning(Messages.maz());
                return false;
            }

            if (GetCurrentSession().Role == UserRole.Boss) return true;

            bool allowed = false;
            if (feature == Messages.mba() || feature == Messages.mbb()) allowed = true;
            else if (feature == Messages.mbc()) allowed = true;
            else if (feature == Messages.mbd()) allowed = false;
            else if (feature == Messages.lgl()) allowed = false;

            return allowed;
        }

        /// <summary>
        /// Ensures the template files exist, then loads the tier's file. On failure it falls back
        /// to the same three message strings EnsureTemplateFiles writes into that tier's file. It
        /// does not change the session's Tier.
        /// </summary>
        public void SetLicenseTier(LicenseTier tier)
        {
            EnsureTemplateFiles();

            string resName;
            switch (tier)
            {
                case LicenseTier.ProShop:
                    resName = Messages.mbe();
                    break;
                case LicenseTier.VipGamer:
                    resName = Messages.mbf();
                    break;
                default:
                    resName = Messages.mbg();
                    break;
            }

            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, resName);
            if (!TryLoadBranding(path))
            {
                // Failed or file missing, apply fallback defaults
                switch (tier)
                {
                    case LicenseTier.ProShop:
                        GetCurrentSession().ShopName = Messages.mbh();
                        GetCurrentSession().ShopSlogan = Messages.mbi();
                        GetCurrentSession().ShopHotline = Messages.mbj();
                        break;
                    case LicenseTier.VipGamer:
                        GetCurrentSession().ShopName = Messages.mbk();
                        GetCurrentSession().ShopSlogan = Messages.mbl();
                        GetCurrentSession().ShopHotline = Messages.mbm();
                        break;
                    default:
                        GetCurrentSession().ShopName = Messages.mbn();
                        GetCurrentSession().ShopSlogan = Messages.mbo();
                        GetCurrentSession().ShopHotline = Messages.mbp();
                        break;
                }
            }

            // sessionChanged goes through the dispatcher when available, and is raised directly if
            // Post throws.
            try { AppHost.Instance?.Dispatcher?.Post(NotifySessionChanged); }
            catch { sessionChanged?.Invoke(); }
        }

        /// <summary>
        /// Writes only the files that are missing and never overwrites. A present file with a bad
        /// signature stays and makes TryLoadBranding fall back. Write errors, such as a read-only
        /// program folder, are logged and swallowed.
        /// </summary>
        public void EnsureTemplateFiles()
        {
            try
            {
                string currentDir = AppDomain.CurrentDomain.BaseDirectory;

                string freePath = System.IO.Path.Combine(currentDir, Messages.mbg());
                string vipPath = System.IO.Path.Combine(currentDir, Messages.mbf());
                string proPath = System.IO.Path.Combine(currentDir, Messages.mbe());

                if (!System.IO.File.Exists(freePath))
                {
                    System.IO.File.WriteAllText(freePath, BuildSignedPayload(Messages.mbn(), Messages.mbo(), Messages.mbp(), Messages.mbq()), Encoding.UTF8);
                }
                if (!System.IO.File.Exists(vipPath))
                {
                    System.IO.File.WriteAllText(vipPath, BuildSignedPayload(Messages.mbk(), Messages.mbl(), Messages.mbm(), Messages.mbr()), Encoding.UTF8);
                }
                if (!System.IO.File.Exists(proPath))
                {
                    System.IO.File.WriteAllText(proPath, BuildSignedPayload(Messages.mbh(), Messages.mbi(), Messages.mbj(), Messages.mbs()), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(Messages.mbt() + ex.Message);
            }
        }

        /// <summary>
        /// The payload is JSON with an IssuedAt Unix timestamp. It is AES-encrypted with a random
        /// IV (default mode CBC with PKCS7 padding), stored as IV followed by ciphertext, and
        /// base64-encoded. The HMAC-SHA256 is taken over that base64 text, not the raw bytes. For a
        /// 100-byte JSON: 112 padded bytes plus 16 IV bytes make 128, which is 172 base64
        /// characters.
        /// </summary>
        public static string BuildSignedPayload(string name, string slogan, string hotline, string emoji)
        {
            var rawPayload = new ShopPayload
            {
                ShopName = name,
                ShopSlogan = slogan,
                ShopHotline = hotline
            };

            rawPayload.IssuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string json = JsonConvert.SerializeObject(rawPayload);
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);

            // AES-256 CBC Encrypt
            byte[] iv = new byte[16];
            // A fresh IV per call makes two files built from the same values differ. Writing the
            // IV first lets TryLoadBranding recover it from the first 16 bytes.
            RandomNumberGenerator.Fill(iv);

            byte[] cipherBytes;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = PayloadKey;
                aesAlg.IV = iv;
                using (var ms = new System.IO.MemoryStream())
                {
                    ms.Write(iv, 0, iv.Length);
                    using (var cs = new CryptoStream(ms, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(jsonBytes, 0, jsonBytes.Length);
                        // FlushFinalBlock emits the padded last block before ms.ToArray reads the
                        // buffer.
                        cs.FlushFinalBlock();
                    }
                    cipherBytes = ms.ToArray();
                }
            }

            string b64 = Convert.ToBase64String(cipherBytes);

            // HMAC-SHA256 Signature
            string sig;
            using (var hmac = new HMACSHA256(SignatureKey))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(b64));
                // A 32-byte hash becomes 64 upper-case hex characters; TryLoadBranding compares
                // case-insensitively.
                sig = Convert.ToHexString(hash);
            }

            var sb = new StringBuilder();
            sb.AppendLine($"{Messages.mbu()}");
            sb.AppendLine($"{Messages.mbv()}");
            sb.AppendLine($"{Messages.mbw()}{emoji}{Messages.kqe()}");
            sb.AppendLine($"{Messages.mbx()}");
            sb.AppendLine($"{Messages.mby()}");
            sb.AppendLine($"{Messages.mbz()}");
            sb.AppendLine($"{Messages.mbv()}");
            // Only these two assignment lines carry data for TryLoadBranding; the surrounding
            // lines are skipped or ignored by its parser.
            sb.AppendLine($"{Messages.mca()}{b64}{Messages.mcb()}");
            sb.AppendLine($"{Messages.mcc()}{sig}{Messages.mcb()}");
            return sb.ToString();
        }

        /// <summary>
        /// Parses the two assignment lines and verifies the HMAC before decrypting. Only a
        /// decrypted payload with at least one non-blank shop field is copied into the session.
        /// Every failure path returns false so SetLicenseTier can apply its defaults.
        /// </summary>
        private bool TryLoadBranding(string path)
        {
            try
            {
                if (!System.IO.File.Exists(path)) return false;

                var lines = System.IO.File.ReadAllLines(path, Encoding.UTF8);
                string cipher = null;
                string sig = null;

                foreach (var lineRaw in lines)
                {
                    string line = lineRaw.Trim();
                    // Lines starting with either skip marker are ignored.
                    if (line.StartsWith(Messages.mcd(), StringComparison.OrdinalIgnoreCase) || line.StartsWith(Messages.mce())) continue;

                    if (line.StartsWith(Messages.mcf(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops the first four characters of a matching line; the rest is an
                        // optional wrapped key=value pair.
                        string assignment = line.Substring(4).Trim();
                        if (assignment.StartsWith(Messages.mcb()) && assignment.EndsWith(Messages.mcb()) && assignment.Length >= 2)
                        {
                            assignment = assignment.Substring(1, assignment.Length - 2);
                        }

                        int eqIdx = assignment.IndexOf('=');
                        // eqIdx > 0 rejects lines with no key before the '='. A value is then
                        // unwrapped only when the marker sits at both ends.
                        if (eqIdx > 0)
                        {
                            string key = assignment.Substring(0, eqIdx).Trim();
                            string value = assignment.Substring(eqIdx + 1).Trim();
                            if (value.StartsWith(Messages.mcb()) && value.EndsWith(Messages.mcb()) && value.Length >= 2)
                            {
                                value = value.Substring(1, value.Length - 2);
                            }

                            // Keys match case-insensitively; if a key appears twice, the later
                            // line wins.
                            if (key.Equals(Messages.mcg(), StringComparison.OrdinalIgnoreCase))
                                cipher = value;
                            else if (key.Equals(Messages.mch(), StringComparison.OrdinalIgnoreCase))
                                sig = value;
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(cipher) || string.IsNullOrWhiteSpace(sig))
                {
                    logger.LogWarning(Messages.mci() + System.IO.Path.GetFileName(path) + Messages.kye());
                    return false;
                }

                // 1. Verify HMAC Signature
                string actualSig;
                // The signature covers the base64 text exactly as read, so any edit to it fails
                // here before decryption is attempted.
                using (var hmac = new HMACSHA256(SignatureKey))
                {
                    byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(cipher));
                    actualSig = Convert.ToHexString(hash);
                }

                if (!actualSig.Equals(sig, StringComparison.OrdinalIgnoreCase))
                {
                    logger.LogWarning(Messages.mcj() + System.IO.Path.GetFileName(path) + Messages.mck());
                    return false;
                }

                // 2. AES-256 CBC Decrypt
                byte[] fullCipherBytes = Convert.FromBase64String(cipher);
                // Sixteen bytes or fewer would be an IV with no ciphertext.
                if (fullCipherBytes.Length <= 16) return false;

                byte[] iv = new byte[16];
                Array.Copy(fullCipherBytes, 0, iv, 0, 16);

                byte[] decryptedBytes;
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = PayloadKey;
                    aesAlg.IV = iv;
                    using (var ms = new System.IO.MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            // Decryption starts after the 16-byte IV; wrong padding throws and is
                            // caught below.
                            cs.Write(fullCipherBytes, 16, fullCipherBytes.Length - 16);
                            cs.FlushFinalBlock();
                        }
                        decryptedBytes = ms.ToArray();
                    }
                }

                // 3. Verify JSON Payload
                var payload = JsonConvert.DeserializeObject<ShopPayload>(Encoding.UTF8.GetString(decryptedBytes));
                // A payload whose three shop fields are all blank is rejected; null fields become
                // empty strings.
                if (payload != null && (!string.IsNullOrWhiteSpace(payload.ShopName) || !string.IsNullOrWhiteSpace(payload.ShopSlogan) || !string.IsNullOrWhiteSpace(payload.ShopHotline)))
                {
                    this.GetCurrentSession().ShopName = payload.ShopName ?? string.Empty;
                    this.GetCurrentSession().ShopSlogan = payload.ShopSlogan ?? string.Empty;
                    this.GetCurrentSession().ShopHotline = payload.ShopHotline ?? string.Empty;

                    logger.LogSuccess(Messages.mcl() + System.IO.Path.GetFileName(path) + Messages.kwr() + this.GetCurrentSession().ShopName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Bad base64, padding or JSON all land here, get logged with the file name, and
                // return false.
                logger.LogWarning(Messages.mcm() + System.IO.Path.GetFileName(path) + Messages.kwr() + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Overwrites the three shop fields in memory (trimmed, null to empty) and raises
        /// sessionChanged directly; nothing here persists them.
        /// </summary>
        public bool ChangePassword(string name, string slogan, string hotline)
        {
            GetCurrentSession().ShopName = name?.Trim() ?? string.Empty;
            GetCurrentSession().ShopSlogan = slogan?.Trim() ?? string.Empty;
            GetCurrentSession().ShopHotline = hotline?.Trim() ?? string.Empty;

            try { sessionChanged?.Invoke(); } catch { }
            return true;
        }

        public void SaveLicenseState()
        {
        }

        /// <summary>
        /// The file is a JSON string array. Blank entries are skipped and the rest trimmed. The set
        /// ignores case, so "A.dll" and "a.dll" become one entry. On error the set keeps whatever
        /// was loaded so far.
        /// </summary>
        private void LoadBlacklist()
        {
            try
            {
                if (System.IO.File.Exists(blacklistPath))
                {
                    var json = System.IO.File.ReadAllText(blacklistPath);
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(json);
                    if (list != null)
                    {
                        foreach (var item in list)
                        {
                            if (!string.IsNullOrWhiteSpace(item))
                                blacklist.Add(item.Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(Messages.mcn() + ex.Message);
            }
        }

        /// <summary>
        /// The whole set is rewritten as a JSON array each time; errors are only logged.
        /// </summary>
        private void SaveBlacklist()
        {
            try
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(blacklist);
                System.IO.File.WriteAllText(blacklistPath, json);
            }
            catch (Exception ex)
            {
                logger.LogWarning(Messages.mco() + ex.Message);
            }
        }

        /// <summary>
        /// Adds the trimmed name and rewrites the file, even when the name was already present.
        /// </summary>
        public void SetStatusMessage(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return;
            blacklist.Add(fileName.Trim());
            SaveBlacklist();
        }

        /// <summary>
        /// Case-insensitive membership test on the trimmed name; blank input is never listed.
        /// </summary>
        public bool HasPendingRequest(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return false;
            return blacklist.Contains(fileName.Trim());
        }

        /// <summary>
        /// Delegates to the backend seat check; the local token count is not changed.
        /// </summary>
        public async Task<bool> ConfirmFeatureAsync(int tokenCost)
        {
            return await authService.CheckSeatAsync(tokenCost);
        }

        /// <summary>
        /// Only non-null results replace the current notices, but the raw tuple, nulls included, is
        /// returned to the caller.
        /// </summary>
        public async Task<(NoticeInfo, NoticeInfo)> RefreshBrandingAsync()
        {
            var result = await authService.FetchProfilesAsync(GetCurrentSession().Email, GetCurrentSession().Hwid);
            if (result.Item1 != null)
                PrimaryBranding = result.Item1;
            if (result.Item2 != null)
                SecondaryBranding = result.Item2;
            return result;
        }

        /// <summary>
        /// Posted to the dispatcher, so it reads the count when it runs, which can be later than
        /// the change that queued it.
        /// </summary>
        private void NotifyTokensChanged()
        {
            tokensChanged?.Invoke(GetCurrentSession().TokensRemaining);
        }

        private void NotifySessionChanged()
        {
            sessionChanged?.Invoke();
        }

        /// <summary>
        /// Json.NET serializes these properties by name inside the encrypted payload; IssuedAt
        /// holds Unix seconds set by BuildSignedPayload.
        /// </summary>
        private class ShopPayload
        {
            public string ShopName { get; set; } = string.Empty;
            public string ShopSlogan { get; set; } = string.Empty;
            public string ShopHotline { get; set; } = string.Empty;
            public long IssuedAt { get; set; }
        }
    }
}
