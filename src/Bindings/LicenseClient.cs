/*
 * Talks to a remote licensing service over HTTP and keeps a signed-in session on disk. Each
 * request method builds a query URL by appending escaped parameters to either the base URL or the
 * fallback URL, then sends it through SendRequestAsync. The reply becomes a LicenseInfo, a bool, a
 * plan list or a notice pair, and JSON replies are read field by field with a default for every
 * absent field. Network and parse failures are caught inside each method and reported as a failed
 * result instead of being thrown. Sessions are serialized to JSON, encrypted with Windows DPAPI
 * for the current user and written to one file under the roaming application-data folder;
 * LoadSessionAsync reverses this and drops sessions whose hardware id no longer matches. The
 * constructor fixes the session path and applies the environment override to both URLs before any
 * other call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using App.Notifications;
using GTA5ModInstaller.Models;
using Messages = BindingMetadata.Messages;

namespace Bindings;

public partial class LicenseClient : AuthService
{
    /// <summary>
    /// Receives masked keys, status messages and caught exception texts from every method here.
    /// </summary>
    private readonly ILogger _logger;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Full path of the encrypted session file; set once in the constructor and shared by the load,
    /// save and delete methods.
    /// </summary>
    private readonly string _sessionFilePath;
    /// <summary>
    /// Prefix for the activation, sign-in and attempts requests; changed only through SetBaseUrl.
    /// </summary>
    private string _baseUrl = Messages.DefaultBaseUrl();
    /// <summary>
    /// Prefix for the entitlement, plans, seat and profile requests.
    /// </summary>
    private string _fallbackUrl = Messages.DefaultFallbackUrl();

    public string GetBaseUrl()
    {
        return _baseUrl;
    }

    public void SetBaseUrl(string value)
    {
        // Blank or whitespace input keeps the current value, so passing an unset (null)
        // environment variable changes nothing; any other input is stored trimmed, e.g. " abc "
        // becomes "abc".
        _baseUrl = string.IsNullOrWhiteSpace(value) ? _baseUrl : value.Trim();
    }

    public string GetFallbackUrl()
    {
        return _fallbackUrl;
    }

    public void SetFallbackUrl(string value)
    {
        // Same rule as SetBaseUrl: blank input is ignored and anything else is stored trimmed.
        _fallbackUrl = string.IsNullOrWhiteSpace(value) ? _fallbackUrl : value.Trim();
    }

    public LicenseClient(ILogger logger)
    {
        _logger = logger;
        // Redirects are followed automatically, so a host that forwards a request still yields the
        // final reply body.
        var handler = new HttpClientHandler { AllowAutoRedirect = true };
        // The 90-second timeout covers every request sent through this client.
        _httpClient = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(90)
        };
        
        // The folder is created up front so later session writes do not fail because the directory
        // is missing.
        var appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Messages.DataFolderName());
        if (!Directory.Exists(appDataDir))
            Directory.CreateDirectory(appDataDir);
            
        _sessionFilePath = Path.Combine(appDataDir, Messages.SessionFileName());

        // GTA5MI_LICENSE_URL points both hosts at another server (e.g. the loopback stand-in); unset keeps the defaults.
        SetBaseUrl(Environment.GetEnvironmentVariable("GTA5MI_LICENSE_URL"));
        // Both setters ignore a null or blank variable, so the defaults stay unless the variable
        // holds text.
        SetFallbackUrl(Environment.GetEnvironmentVariable("GTA5MI_LICENSE_URL"));
    }

    /// <summary>
    /// Keeps only the first four characters for logging: "ABCD1234" becomes "ABCD****", and a key
    /// of four or fewer characters is hidden completely as "****". Callers pass an already trimmed,
    /// non-empty key.
    /// </summary>
    private static string MaskKey(string key)
    {
        return key.Length <= 4 ? "****" : key.Substring(0, 4) + "****";
    }

    public override async Task<LicenseInfo> ActivateAsync(string productKey, string email, string hwid, string channel = "", bool isBeta = false)
    {
        // Null arguments become empty strings here, so the later Trim, IsNullOrWhiteSpace and
        // EscapeDataString calls never receive null.
        productKey = (productKey ?? string.Empty).Trim();
        email = (email ?? string.Empty).Trim();
        hwid = (hwid ?? string.Empty).Trim();
        channel = (channel ?? string.Empty).Trim();

        // Key and email are checked before any network call; a failure returns a default, inactive
        // LicenseInfo with the matching message.
        if (string.IsNullOrWhiteSpace(productKey))
            return new LicenseInfo(false, Messages.InvalidKeyMessage(), LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, false, false);
        if (string.IsNullOrWhiteSpace(email))
            return new LicenseInfo(false, Messages.EmailRequiredMessage(), LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, false, false);

        _logger.LogInfo(Messages.LogActivatePrefix() + MaskKey(productKey) + Messages.LogKeySuffix());

        try
        {
            // Every user value is passed through Uri.EscapeDataString, so characters such as "&"
            // or "=" in an email cannot split the query. The isBeta flag switches both the beta
            // and the queue parameters together.
            string requestUrl = $"{GetBaseUrl()}{Messages.KeyQuery()}{Uri.EscapeDataString(productKey)}" +
                                $"{Messages.EmailQuery()}{Uri.EscapeDataString(email)}" +
                                $"{Messages.ChannelQuery()}{Uri.EscapeDataString(channel)}" +
                                $"{Messages.HwidQuery()}{Uri.EscapeDataString(hwid)}" +
                                $"{Messages.BetaQuery()}{(isBeta ? Messages.BetaOn() : Messages.BetaOff())}" +
                                $"{Messages.QueueQuery()}{(isBeta ? Messages.QueueOn() : Messages.QueueOff())}";

            var responseText = await SendRequestAsync(requestUrl);
            // Parse throws on a body that is not JSON, which lands in the catch below as a service
            // error; the using disposes the document when the method returns.
            using var jsonDoc = JsonDocument.Parse(responseText);
            var root = jsonDoc.RootElement;

            // An absent or null field reads as empty, except that the channel falls back to the
            // channel that was sent and the plan name falls back to a default plan name.
            string status = root.TryGetProperty(Messages.StatusField(), out var statusProp) ? statusProp.GetString() ?? string.Empty : string.Empty;
            string message = root.TryGetProperty(Messages.MessageField(), out var messageProp) ? messageProp.GetString() ?? string.Empty : string.Empty;
            string verifiedChannel = root.TryGetProperty(Messages.ChannelField(), out var channelProp) ? channelProp.GetString() ?? string.Empty : channel;
            string keyPlanName = root.TryGetProperty(Messages.PlanNameField(), out var pnProp) ? pnProp.GetString() ?? string.Empty : Messages.DefaultPlanName();
            // GetInt32 throws if the slots field is not a number, so a malformed count also ends
            // in the catch block.
            int activatedSlots = root.TryGetProperty(Messages.SlotsField(), out var slotProp) ? slotProp.GetInt32() : 0;

            DateTime? expiresAt = null;
            // An expiry that is missing or cannot be parsed leaves expiresAt null instead of
            // failing the activation.
            if (root.TryGetProperty(Messages.ExpiresAtField(), out var expiresProp) && DateTime.TryParse(expiresProp.GetString(), out DateTime parsedTime))
            {
                expiresAt = parsedTime;
            }

            // The grace flag is false when absent; a non-boolean value makes GetBoolean throw into
            // the catch.
            bool inGrace = root.TryGetProperty(Messages.GracePeriodField(), out var gProp) && gProp.GetBoolean();
            DateTime? graceDeadline = null;
            // The primary deadline field wins; the alternate field is read only when the primary
            // is absent or unparsable.
            if (root.TryGetProperty(Messages.GraceDeadlineField(), out var gdProp) && DateTime.TryParse(gdProp.GetString(), out DateTime parsedGrace))
            {
                graceDeadline = parsedGrace;
            }
            else if (root.TryGetProperty(Messages.GraceDeadlineAltField(), out var gdAltProp) && DateTime.TryParse(gdAltProp.GetString(), out DateTime parsedGraceAlt))
            {
                graceDeadline = parsedGraceAlt;
            }

            string assignedKey = root.TryGetProperty(Messages.AssignedKeyField(), out var akProp) ? akProp.GetString() ?? string.Empty : string.Empty;
            string verifiedEmail = root.TryGetProperty(Messages.UserEmailField(), out var emailProp) ? emailProp.GetString() ?? string.Empty : string.Empty;
            string verifiedUsername = root.TryGetProperty(Messages.UserNameField(), out var usernameProp) ? usernameProp.GetString() ?? string.Empty : string.Empty;
            string verifiedStatus = root.TryGetProperty(Messages.UserStatusField(), out var stProp) ? stProp.GetString() ?? string.Empty : string.Empty;

            // When the server returns no email, the assigned key value stands in for it.
            if (string.IsNullOrEmpty(verifiedEmail) && !string.IsNullOrEmpty(assignedKey))
                verifiedEmail = assignedKey;

            LicenseTier tier;
            // The plan name is upper-cased with the invariant culture before comparison, so a
            // server reply in lower or mixed case still maps to the same tier.
            string normalizedPlan = keyPlanName.ToUpperInvariant();
            if (normalizedPlan == Messages.VipPlanName() || normalizedPlan == Messages.VipPlanAlias())
            {
                tier = LicenseTier.VipGamer;
            }
            else if (normalizedPlan == Messages.ProPlanName() || normalizedPlan == Messages.ProPlanAlias() || normalizedPlan == Messages.ProPlanAlias2() || normalizedPlan == Messages.ShopPlanName())
            {
                tier = LicenseTier.ProShop;
            }
            else
            {
                tier = LicenseTier.Free;
            }

            LicensePlanType planType;
            // Tier fixes the plan type: VipGamer gives Monthly, ProShop gives Developer and
            // anything else gives Free.
            switch (tier)
            {
                case LicenseTier.VipGamer:
                    planType = LicensePlanType.Monthly;
                    break;
                case LicenseTier.ProShop:
                    planType = LicensePlanType.Developer;
                    break;
                default:
                    planType = LicensePlanType.Free;
                    break;
            }

            // Status checks run in a fixed order (bound, unlicensed, in use, then any non-success
            // status) and each returns early. The bound and in-use results set the boolean that
            // follows the seven empty strings and repeat the message after it.
            if (status.Equals(Messages.StatusKeyBound(), StringComparison.OrdinalIgnoreCase) ||
                status.Equals(Messages.StatusKeyBoundAlt(), StringComparison.OrdinalIgnoreCase))
            {
                string boundMsg = !string.IsNullOrWhiteSpace(message) ? message : Messages.KeyBoundMessage();
                _logger.LogWarning(Messages.LogKeyBoundPrefix() + boundMsg);
                return new LicenseInfo(false, boundMsg, tier, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, true, boundMsg, false, null, null, false, false);
            }

            // Unlicensed is the one outcome that sets the later flag placed just before the two
            // notice slots.
            if (status.Equals(Messages.StatusUnlicensed(), StringComparison.OrdinalIgnoreCase))
            {
                return new LicenseInfo(false, string.IsNullOrWhiteSpace(message) ? Messages.UnlicensedMessage() : message, tier, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, true, null, null, false, false);
            }

            if (status.Equals(Messages.StatusKeyInUse(), StringComparison.OrdinalIgnoreCase))
            {
                string inUseMsg = string.IsNullOrWhiteSpace(message) ? Messages.KeyInUseMessage() : message;
                _logger.LogWarning(Messages.LogKeyInUsePrefix() + inUseMsg);
                return new LicenseInfo(false, inUseMsg, tier, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, true, inUseMsg, false, null, null, false, false);
            }

            // Only these four statuses, compared without regard to case, count as success;
            // everything else is rejected below.
            if (!(status.Equals(Messages.StatusActive(), StringComparison.OrdinalIgnoreCase) ||
                  status.Equals(Messages.StatusValid(), StringComparison.OrdinalIgnoreCase) ||
                  status.Equals(Messages.StatusOk(), StringComparison.OrdinalIgnoreCase) ||
                  status.Equals(Messages.StatusAccepted(), StringComparison.OrdinalIgnoreCase)))
            {
                string rejectMsg;
                // These comparisons use == and are case-sensitive. A status that differs only in
                // case falls through to the generic rejection text, and an expired key always gets
                // the fixed expired message, ignoring the server's text.
                if (status == Messages.StatusExpired())
                    rejectMsg = Messages.ExpiredMessage();
                else if (status == Messages.StatusRevoked())
                    rejectMsg = !string.IsNullOrWhiteSpace(message) ? message : Messages.RevokedMessage();
                else if (status == Messages.StatusSuspended())
                    rejectMsg = !string.IsNullOrWhiteSpace(message) ? message : Messages.SuspendedMessage();
                else if (status == Messages.StatusInvalid())
                    rejectMsg = !string.IsNullOrWhiteSpace(message) ? message : Messages.InvalidMessage();
                else if (status == Messages.StatusBlocked())
                    rejectMsg = !string.IsNullOrWhiteSpace(message) ? message : Messages.BlockedMessage();
                else
                    rejectMsg = string.IsNullOrWhiteSpace(message) ? Messages.RejectedMessage() : message;

                // The blocked flag is computed case-insensitively, so it can be set even when the
                // message above came from the generic branch.
                bool isBlocked = status.Equals(Messages.StatusBlocked(), StringComparison.OrdinalIgnoreCase);
                _logger.LogWarning(Messages.LogRejectedPrefix() + rejectMsg);
                return new LicenseInfo(false, rejectMsg, tier, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, isBlocked, false);
            }

            _logger.LogSuccess($"{Messages.LogActivatedPrefix()}{tier}{Messages.LogActivatedSlots()}{activatedSlots}{Messages.LogSlotsSuffix()}");

            // Notices are parsed only on a successful activation; ParseNoticeInfo returns null for
            // anything unusable.
            NoticeInfo? currentNotice = null;
            if (root.TryGetProperty(Messages.CurrentNoticeField(), out var ciProp))
                currentNotice = ParseNoticeInfo(ciProp);
            NoticeInfo? pendingNotice = null;
            if (root.TryGetProperty(Messages.PendingNoticeField(), out var piProp))
                pendingNotice = ParseNoticeInfo(piProp);

            // The result echoes the trimmed productKey and email the caller sent, next to the
            // values the server reported.
            return new LicenseInfo(
                true,
                string.IsNullOrWhiteSpace(message) ? Messages.ActivatedMessage() : message,
                tier,
                planType,
                activatedSlots,
                expiresAt,
                inGrace,
                graceDeadline,
                assignedKey,
                verifiedEmail,
                verifiedUsername,
                verifiedStatus,
                verifiedChannel,
                productKey,
                email,
                false,
                string.Empty,
                false,
                currentNotice,
                pendingNotice,
                false,
                false);
        }
        catch (Exception ex)
        {
            _logger.LogError(Messages.LogActivateErrorPrefix() + ex.Message, ex);
            // The last flag is true only here, which lets callers tell a transport or parse
            // failure apart from a rejection by the server.
            return new LicenseInfo(false, Messages.ServiceErrorPrefix() + ex.Message, LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, false, true);
        }
    }

    /// <summary>
    /// Signs in with a key alone; the email is optional and is sent even when empty.
    /// </summary>
    public override async Task<LicenseInfo> SignInAsync(string productKey, string email)
    {
        productKey = (productKey ?? string.Empty).Trim();
        email = (email ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(productKey))
            return new LicenseInfo(false, Messages.SignInKeyRequiredMessage(), LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, false, false);

        _logger.LogInfo(Messages.LogSignInPrefix() + MaskKey(productKey) + Messages.LogKeySuffix());

        try
        {
            // The email is sent under the ChannelQuery parameter, and the fixed SignInQuerySuffix
            // closes the query.
            string requestUrl = $"{GetBaseUrl()}{Messages.SignInKeyQuery()}{Uri.EscapeDataString(productKey)}" +
                                $"{Messages.ChannelQuery()}{Uri.EscapeDataString(email)}" +
                                $"{Messages.SignInQuerySuffix()}";

            var responseText = await SendRequestAsync(requestUrl);
            using var jsonDoc = JsonDocument.Parse(responseText);
            var root = jsonDoc.RootElement;

            string status = root.TryGetProperty(Messages.StatusField(), out var statusProp) ? statusProp.GetString() ?? string.Empty : string.Empty;
            string message = root.TryGetProperty(Messages.MessageField(), out var messageProp) ? messageProp.GetString() ?? string.Empty : string.Empty;
            // When the server sends no channel, the email that was sent is used as the channel.
            string verifiedChannel = root.TryGetProperty(Messages.ChannelField(), out var channelProp) ? channelProp.GetString() ?? string.Empty : email;
            // The fallback label uses at most the first eight key characters: key "ABCDEFGHIJ"
            // contributes "ABCDEFGH" and key "ABC" contributes "ABC"; Math.Min keeps Substring in
            // range.
            string sessionLabel = root.TryGetProperty(Messages.SessionLabelField(), out var labelProp)
                ? labelProp.GetString() ?? string.Empty
                : Messages.SessionLabelPrefix() + productKey.Substring(0, Math.Min(8, productKey.Length)) + Messages.SessionLabelSuffix();
            // The fallback reference embeds the full key after a fixed prefix.
            string sessionRef = root.TryGetProperty(Messages.SessionRefField(), out var refProp)
                ? refProp.GetString() ?? string.Empty
                : Messages.SessionRefPrefix() + productKey;

            // Slots default to 5 and are clamped into 1..5: 3 stays 3, while 0, a negative number
            // or 7 becomes 5.
            int activatedSlots = root.TryGetProperty(Messages.SlotsField(), out var slotProp) ? slotProp.GetInt32() : 5;
            if (activatedSlots <= 0 || activatedSlots > 5) activatedSlots = 5;

            DateTime? expiresAt = null;
            if (root.TryGetProperty(Messages.ExpiresAtField(), out var expiresProp) && DateTime.TryParse(expiresProp.GetString(), out DateTime parsedTime))
            {
                expiresAt = parsedTime;
            }

            bool inGrace = root.TryGetProperty(Messages.GracePeriodField(), out var gProp) && gProp.GetBoolean();

            // Unlike ActivateAsync, absent identity fields fall back to fixed default values
            // instead of empty strings.
            string verifiedEmail = root.TryGetProperty(Messages.UserEmailField(), out var emailProp) ? emailProp.GetString() ?? string.Empty : Messages.DefaultUserEmail();
            string verifiedUsername = root.TryGetProperty(Messages.UserNameField(), out var usernameProp) ? usernameProp.GetString() ?? string.Empty : Messages.DefaultUserName();
            string verifiedStatus = root.TryGetProperty(Messages.UserStatusField(), out var stProp) ? stProp.GetString() ?? string.Empty : Messages.DefaultUserStatus();

            // Only the primary bound status is recognised here; the unlicensed, in-use and
            // alternate bound statuses fall into the generic rejection below.
            if (status.Equals(Messages.StatusKeyBound(), StringComparison.OrdinalIgnoreCase))
            {
                string boundMsg = !string.IsNullOrWhiteSpace(message) ? message : Messages.SignInKeyBoundMessage();
                return new LicenseInfo(false, boundMsg, LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, true, boundMsg, false, null, null, false, false);
            }

            if (!(status.Equals(Messages.StatusActive(), StringComparison.OrdinalIgnoreCase) ||
                  status.Equals(Messages.StatusValid(), StringComparison.OrdinalIgnoreCase) ||
                  status.Equals(Messages.StatusOk(), StringComparison.OrdinalIgnoreCase) ||
                  status.Equals(Messages.StatusAccepted(), StringComparison.OrdinalIgnoreCase)))
            {
                return new LicenseInfo(false, string.IsNullOrWhiteSpace(message) ? Messages.SignInRejectedMessage() : message, LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, false, false);
            }

            _logger.LogSuccess($"{Messages.LogSignedInPrefix()}{activatedSlots}{Messages.LogSlotsSuffix()}");

            NoticeInfo? currentNotice = null;
            if (root.TryGetProperty(Messages.CurrentNoticeField(), out var ciProp))
                currentNotice = ParseNoticeInfo(ciProp);
            NoticeInfo? pendingNotice = null;
            if (root.TryGetProperty(Messages.PendingNoticeField(), out var piProp))
                pendingNotice = ParseNoticeInfo(piProp);

            // A successful sign-in always reports the Free tier and plan, no grace deadline and no
            // assigned key. The session label and reference fill the two positions where
            // ActivateAsync puts the product key and email.
            return new LicenseInfo(
                true,
                string.IsNullOrWhiteSpace(message) ? Messages.SignedInMessage() : message,
                LicenseTier.Free,
                LicensePlanType.Free,
                activatedSlots,
                expiresAt,
                inGrace,
                null,
                string.Empty,
                verifiedEmail,
                verifiedUsername,
                verifiedStatus,
                verifiedChannel,
                sessionLabel,
                sessionRef,
                false,
                string.Empty,
                false,
                currentNotice,
                pendingNotice,
                false,
                false);
        }
        catch (Exception ex)
        {
            _logger.LogError(Messages.LogSignInErrorPrefix() + ex.Message, ex);
            return new LicenseInfo(false, Messages.ServiceErrorPrefix() + ex.Message, LicenseTier.Free, LicensePlanType.Free, 0, null, false, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, false, null, null, false, true);
        }
    }

    /// <summary>
    /// Returns true only when the reply text contains the OK marker, checked with the default
    /// case-sensitive ordinal Contains; an empty key or email returns false without any request.
    /// The attempts count is sent as given.
    /// </summary>
    public async Task<bool> CheckAttemptsAsync(string productKey, string email, int attempts)
    {
        productKey = (productKey ?? string.Empty).Trim();
        email = (email ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(productKey) || string.IsNullOrWhiteSpace(email))
            return false;

        try
        {
            var requestUrl = $"{GetBaseUrl()}{Messages.AttemptsKeyQuery()}{Uri.EscapeDataString(productKey)}" +
                $"{Messages.EmailQuery()}{Uri.EscapeDataString(email)}" +
                $"{Messages.AttemptsCountQuery()}{attempts}";

            var responseText = await SendRequestAsync(requestUrl);
            return responseText.Contains(Messages.OkResponseMarker());
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.LogAttemptsErrorPrefix() + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Only an empty channel skips the request; key, email and hwid may be empty and are still sent
    /// to the fallback host.
    /// </summary>
    public override async Task<bool> CheckEntitlementAsync(string productKey, string email, string hwid, string channel)
    {
        productKey = (productKey ?? string.Empty).Trim();
        email = (email ?? string.Empty).Trim();
        hwid = (hwid ?? string.Empty).Trim();
        channel = (channel ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(channel))
            return false;

        try
        {
            var requestUrl = $"{GetFallbackUrl()}{Messages.EntitlementKeyQuery()}{Uri.EscapeDataString(productKey)}" +
                $"{Messages.SecondQuery()}{Uri.EscapeDataString(email)}" +
                $"{Messages.EntitlementHwidQuery()}{Uri.EscapeDataString(hwid)}" +
                $"{Messages.EntitlementChannelQuery()}{Uri.EscapeDataString(channel)}";

            var responseText = await SendRequestAsync(requestUrl);
            // Any of three markers anywhere in the reply, ignoring case, counts as entitled, since
            // this is substring matching and not parsing.
            return responseText.Contains(Messages.OkResponseMarker(), StringComparison.OrdinalIgnoreCase) ||
                   responseText.Contains(Messages.OkResponseMarkerSpaced(), StringComparison.OrdinalIgnoreCase) ||
                   responseText.Contains(Messages.OkResponseMarkerAlt(), StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.LogEntitlementErrorPrefix() + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns null whenever no usable session exists: no file, a decryption or JSON failure, a
    /// hardware mismatch or an expired session.
    /// </summary>
    public override async Task<UserSession?> LoadSessionAsync(string hwid)
    {
        try
        {
            if (!File.Exists(_sessionFilePath))
                return null;

            var encryptedBytes = await File.ReadAllBytesAsync(_sessionFilePath);
            // Unprotect with CurrentUser scope only succeeds for the Windows user who saved the
            // file; otherwise it throws into the catch, which returns null and leaves the file in
            // place.
            var decryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            var json = Encoding.UTF8.GetString(decryptedBytes);
            
            var session = JsonSerializer.Deserialize<UserSession>(json);
            if (session == null)
                return null;

            // The hardware check is skipped for ProShop sessions and whenever either hwid is
            // blank; the comparison trims both sides and ignores case.
            if (session.Tier != LicenseTier.ProShop &&
                !string.IsNullOrWhiteSpace(session.Hwid) &&
                !string.IsNullOrWhiteSpace(hwid) &&
                !string.Equals(session.Hwid.Trim(), hwid.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning($"{Messages.SessionHwidMismatchPrefix()}{session.Hwid}{Messages.SessionHwidMismatchMiddle()}{hwid}{Messages.SessionHwidMismatchSuffix()}");
                // A mismatched session file is deleted so the next load does not find it again.
                await DeleteSession();
                return null;
            }

            // An expired session is refused but, unlike a hardware mismatch, the file is kept.
            if (session.IsExpired)
            {
                _logger.LogWarning(Messages.ExpiredSessionLog());
                return null;
            }

            return session;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.LogSessionLoadErrorPrefix() + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Overwrites the whole session file in the format LoadSessionAsync expects; any failure is
    /// only logged, so the caller cannot tell whether the write happened.
    /// </summary>
    public async Task SaveSessionAsync(UserSession session)
    {
        try
        {
            var json = JsonSerializer.Serialize(session);
            var plainBytes = Encoding.UTF8.GetBytes(json);
            var encryptedBytes = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);
            
            await File.WriteAllBytesAsync(_sessionFilePath, encryptedBytes);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.SaveSessionAsyncErrorPrefix() + ex.Message);
        }
    }

    /// <summary>
    /// Synchronous twin of SaveSessionAsync that writes the same encrypted format, so either
    /// writer's file loads the same way.
    /// </summary>
    public override void SaveSession(UserSession session)
    {
        try
        {
            var json = JsonSerializer.Serialize(session);
            var encryptedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);

            File.WriteAllBytes(_sessionFilePath, encryptedBytes);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.SaveSessionErrorPrefix() + ex.Message);
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task; errors from the delete are swallowed
    /// without logging.
    /// </summary>
    public override Task DeleteSession()
    {
        try
        {
            if (File.Exists(_sessionFilePath))
                File.Delete(_sessionFilePath);
        }
        catch
        {
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a success flag, the parsed entries (null on failure) and a message for display.
    /// </summary>
    public async Task<(bool IsValid, List<ContactInfo>? Contacts, string Message)> FetchPlansAsync()
    {
        try
        {
            string requestUrl = GetFallbackUrl() + Messages.PlansQuery();

            string responseText = await SendRequestAsync(requestUrl);
            using var jsonDoc = JsonDocument.Parse(responseText);
            var root = jsonDoc.RootElement;

            // Success requires the status to equal the OK status exactly, case-sensitively, unlike
            // the case-insensitive checks in activation.
            if (root.TryGetProperty(Messages.StatusField(), out var statusElement) && statusElement.GetString() == Messages.StatusOk())
            {
                // An OK reply without a keys array still counts as success and yields an empty
                // list with the no-plans message.
                if (root.TryGetProperty(Messages.KeysField(), out var keysElement) && keysElement.ValueKind == JsonValueKind.Array)
                {
                    var contacts = new List<ContactInfo>();
                    foreach (var item in keysElement.EnumerateArray())
                    {
                        var key = item.TryGetProperty(Messages.KeyField(), out var keyProp) ? keyProp.GetString() ?? string.Empty : string.Empty;
                        var primaryText = item.TryGetProperty(Messages.PrimaryTextField(), out var ptProp) ? ptProp.GetString() ?? string.Empty : string.Empty;
                        var secondaryText = item.TryGetProperty(Messages.SecondaryTextField(), out var stProp) ? stProp.GetString() ?? string.Empty : string.Empty;
                        // The label falls back to the default both when the field is absent and
                        // when it is null.
                        var defaultLabel = item.TryGetProperty(Messages.DefaultLabelField(), out var dlProp) ? dlProp.GetString() ?? Messages.DefaultLabel() : Messages.DefaultLabel();
                        var extraText = item.TryGetProperty(Messages.ExtraTextField(), out var etProp) ? etProp.GetString() ?? string.Empty : string.Empty;

                        // Entries lacking primary or secondary text are skipped, so the reported
                        // count covers only kept entries: three entries with one missing secondary
                        // text give 2.
                        if (!string.IsNullOrWhiteSpace(primaryText) && !string.IsNullOrWhiteSpace(secondaryText))
                        {
                            var contact = new ContactInfo();
                            contact.Key = key;
                            contact.PrimaryText = primaryText;
                            contact.SecondaryText = secondaryText;
                            contact.DefaultLabel = defaultLabel;
                            contact.ExtraText = extraText;
                            contacts.Add(contact);
                        }
                    }

                    _logger.LogSuccess($"{Messages.LogPlansLoadedPrefix()}{contacts.Count}{Messages.PlansLoadedSuffix()}");
                    return (true, contacts, $"{Messages.PlansLoadedPrefix()}{contacts.Count}{Messages.PlansLoadedSuffix()}");
                }

                return (true, new List<ContactInfo>(), Messages.NoPlansMessage());
            }

            string message = root.TryGetProperty(Messages.MessageField(), out var messageProp) ? messageProp.GetString() ?? string.Empty : string.Empty;
            _logger.LogWarning(Messages.LogPlansFailedPrefix() + message);
            // A server message containing the error marker is replaced by a generic unavailable
            // message before it is returned.
            if (message.Contains(Messages.PlansErrorMarker(), StringComparison.OrdinalIgnoreCase))
            {
                message = Messages.PlansUnavailableMessage();
            }

            return (false, null, message);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.LogPlansErrorPrefix() + ex.Message);
            // An exception returns a fixed error message rather than the exception text, which
            // goes only to the log.
            return (false, null, Messages.PlansErrorMessage());
        }
    }

    /// <summary>
    /// An attempts value of 0, 1 or less returns false without a request; 2 or more is sent.
    /// Success is a case-sensitive match of the OK marker in the reply.
    /// </summary>
    public override async Task<bool> CheckSeatAsync(int attempts)
    {
        if (attempts <= 1)
            return false;

        try
        {
            string requestUrl = $"{GetFallbackUrl()}{Messages.SeatQuery()}{attempts}";

            string responseText = await SendRequestAsync(requestUrl);
            return responseText.Contains(Messages.OkResponseMarker());
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.LogSeatErrorPrefix() + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Null email or hwid is sent as an empty value; either notice in the returned pair may be
    /// null, and any failure returns (null, null).
    /// </summary>
    public override async Task<(NoticeInfo? Current, NoticeInfo? Pending)> FetchProfilesAsync(string email, string hwid)
    {
        try
        {
            var requestUrl = $"{GetFallbackUrl()}{Messages.ProfilesQuery()}{Uri.EscapeDataString(email ?? string.Empty)}" +
                $"{Messages.SecondQuery()}{Uri.EscapeDataString(hwid ?? string.Empty)}";
            var responseText = await SendRequestAsync(requestUrl);

            using var jsonDoc = JsonDocument.Parse(responseText);
            var root = jsonDoc.RootElement;

            NoticeInfo? currentNotice = null;
            if (root.TryGetProperty(Messages.CurrentNoticeField(), out var ciProp))
                currentNotice = ParseNoticeInfo(ciProp);
            NoticeInfo? pendingNotice = null;
            if (root.TryGetProperty(Messages.PendingNoticeField(), out var piProp))
                pendingNotice = ParseNoticeInfo(piProp);

            return (currentNotice, pendingNotice);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.LogProfilesErrorPrefix() + ex.Message);
            return (null, null);
        }
    }

    /// <summary>
    /// Converts one notice object from a reply into a NoticeInfo, or null when it cannot be used;
    /// all three notice readers in this class go through here.
    /// </summary>
    private NoticeInfo? ParseNoticeInfo(JsonElement element)
    {
        // Null, arrays and other non-object values produce no notice.
        if (element.ValueKind != JsonValueKind.Object)
            return null;

        try
        {
            // The title is read from the key field and the link text from the message field, so
            // the field names do not line up with the properties they fill.
            string title = element.TryGetProperty(Messages.KeyField(), out var titleProp) ? titleProp.GetString() ?? string.Empty : string.Empty;
            string message = element.TryGetProperty(Messages.NoticeMessageField(), out var messageProp) ? messageProp.GetString() ?? string.Empty : string.Empty;
            string linkText = element.TryGetProperty(Messages.MessageField(), out var linkTextProp) ? linkTextProp.GetString() ?? string.Empty : string.Empty;
            string linkUrl = element.TryGetProperty(Messages.LinkUrlField(), out var linkUrlProp) ? linkUrlProp.GetString() ?? string.Empty : string.Empty;
            // The image falls back to the default when the field is absent or null.
            string imageUrl = element.TryGetProperty(Messages.ImageUrlField(), out var imageProp) ? imageProp.GetString() ?? Messages.DefaultImageUrl() : Messages.DefaultImageUrl();
            string actionText = element.TryGetProperty(Messages.ActionTextField(), out var actionTextProp) ? actionTextProp.GetString() ?? string.Empty : string.Empty;
            string actionUrl = element.TryGetProperty(Messages.ActionUrlField(), out var actionUrlProp) ? actionUrlProp.GetString() ?? string.Empty : string.Empty;
            // A non-number priority or non-boolean visibility throws, and the catch turns that
            // into a null notice, so one malformed notice does not fail the surrounding reply.
            int priority = element.TryGetProperty(Messages.PriorityField(), out var priorityProp) ? priorityProp.GetInt32() : 0;
            bool isVisible = element.TryGetProperty(Messages.VisibleField(), out var visibleProp) && visibleProp.GetBoolean();

            // A notice needs either message text or link text; with neither it is dropped.
            if (string.IsNullOrWhiteSpace(message) && string.IsNullOrWhiteSpace(linkText))
                return null;

            var notice = new NoticeInfo();
            notice.Title = title;
            notice.Priority = priority;
            notice.Message = message;
            notice.LinkText = linkText;
            notice.LinkUrl = linkUrl;
            notice.ImageUrl = imageUrl;
            notice.ActionText = actionText;
            notice.ActionUrl = actionUrl;
            notice.IsVisible = isVisible;
            return notice;
        }
        catch
        {
            return null;
        }
    }
}
