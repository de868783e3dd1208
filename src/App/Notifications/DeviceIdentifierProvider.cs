using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Notifications;

/// <summary>
/// The licensing hardware id: a hash of this machine's id (the OS machine id where there is one,
/// else the machine and user name), shown grouped as XXXX-XXXX-XXXX-XXXX.
/// </summary>
public static class DeviceIdentifierProvider
{
    public static string GetDeviceIdentifier()
    {
        string source = Environment.MachineName;
        try
        {
            if (File.Exists("/etc/machine-id")) source = File.ReadAllText("/etc/machine-id").Trim();
        }
        catch { }
        var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        return $"{hex[..4]}-{hex[4..8]}-{hex[8..12]}-{hex[12..16]}";
    }
}
