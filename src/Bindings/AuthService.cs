using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;

namespace Bindings;

/// <summary>
/// The licence server's client: activation, free sign-in, entitlement and seat checks, notices,
/// and the locally kept session.
/// </summary>
public abstract class AuthService
{
    public abstract Task<LicenseInfo> ActivateAsync(string productKey, string email, string hwid, string channel = "", bool isBeta = false);
    public abstract Task<LicenseInfo> SignInAsync(string productKey, string email);
    public abstract Task<bool> CheckEntitlementAsync(string productKey, string email, string hwid, string channel);
    public abstract Task<bool> CheckSeatAsync(int attempts);
    public abstract Task<(NoticeInfo? Current, NoticeInfo? Pending)> FetchProfilesAsync(string email, string hwid);
    public abstract Task<UserSession?> LoadSessionAsync(string hwid);
    public abstract void SaveSession(UserSession session);
    public abstract Task DeleteSession();
}
