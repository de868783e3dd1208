/*
 * Defines the contract for account, session and license state: sign-in and sign-out, token and key
 * checks, tier and feature queries, branding notices and callback registration. Sign-in, session
 * refresh, token and async key checks, feature confirmation and branding refresh return tasks.
 * Most other queries return plain values at once. Callbacks are added and removed through matching
 * Add and Remove pairs.
 */
using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IAuthService
{
    UserSession GetCurrentSession();
    string GetMachineId();
    Task<bool> VerifyTokenAsync(string token);
    Task<LicenseInfo> SignInAsync(string username, string password);
    Task<LicenseInfo> RefreshSessionAsync();
    Task<bool> SignOutAsync();
    void ClearCachedCredentials();
    void SetUserRole(UserRole role);
    bool IsUsernameTaken(string username);
    LicenseTier GetLicenseTier();
    bool IsOnline();
    bool IsStudio();
    int GetTokensRemaining();
    string GetReferralCode();
    bool IsLicenseActive();
    bool CanUseFeature(int feature);
    bool CheckFeatureAccess(int feature, string context);
    void ReloadLicense();
    /// <summary>
    /// This name has four overloads, taking Action&lt;int&gt;, Action, Action&lt;string&gt; and
    /// Action&lt;string, string&gt;. The compiler picks one from the delegate type, so a lambda's
    /// parameter count decides which overload receives it.
    /// </summary>
    void AddDownloadProgressHandler(Action<int> handler);
    void RemoveDownloadProgressHandler(Action<int> handler);
    string GetServerUrl();
    string GetAppVersion();
    (bool Success, string message) ValidateStoredToken();
    (bool Success, string message) ValidateKey(string key);
    /// <summary>
    /// Unlike ValidateKey, this async form also takes a machine id, such as the value GetMachineId
    /// returns.
    /// </summary>
    Task<(bool Success, string message)> ValidateKeyAsync(string key, string machineId);
    string GetDisplayName();
    string GetEmail();
    TimeSpan GetSessionLifetime();
    void AddDownloadProgressHandler(Action handler);
    void RemoveDownloadProgressHandler(Action handler);
    void AddDownloadProgressHandler(Action<string> value);
    void RemoveDownloadProgressHandler(Action<string> value);
    void AddDownloadProgressHandler(Action<string, string> value);
    void RemoveDownloadProgressHandler(Action<string, string> value);
    void SetLicenseTier(LicenseTier tier);
    bool ChangePassword(string currentPassword, string newPassword, string confirmPassword);
    void AddAccountLockedHandler(Action handler);
    void RemoveAccountLockedHandler(Action handler);
    NoticeInfo PrimaryBranding { get; }
    NoticeInfo SecondaryBranding { get; }
    Task<bool> ConfirmFeatureAsync(int feature);
    Task<(NoticeInfo, NoticeInfo)> RefreshBrandingAsync();
    void SetStatusMessage(string message);
    bool HasPendingRequest(string requestId);
}
