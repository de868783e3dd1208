// Stand-in for System.Security.Cryptography.ProtectedData (Windows DPAPI), which throws
// PlatformNotSupportedException off Windows. Only what the program calls (LicenseClient's session file):
// Protect, Unprotect and the CurrentUser scope. The work goes to ASP.NET Core Data Protection, whose key
// ring is kept per user (~/.aspnet/DataProtection-Keys), so that, as with the CurrentUser scope, what one
// user protected another cannot read. A payload that can't be read throws CryptographicException.
using System;
using Microsoft.AspNetCore.DataProtection;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser = 0,
    }

    public static class ProtectedData
    {
        private static readonly Lazy<IDataProtectionProvider> Provider =
            new(() => DataProtectionProvider.Create(typeof(ProtectedData).FullName!));

        // The optional entropy must be given again to unprotect, as with DPAPI.
        private static IDataProtector For(byte[]? optionalEntropy, DataProtectionScope scope) =>
            Provider.Value.CreateProtector(scope.ToString(), Convert.ToBase64String(optionalEntropy ?? Array.Empty<byte>()));

        public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope) =>
            For(optionalEntropy, scope).Protect(userData);

        public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope) =>
            For(optionalEntropy, scope).Unprotect(encryptedData);
    }
}
