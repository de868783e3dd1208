/*
 * One manifest condition, in one of two forms: a name with a file path and registry key, or a
 * target with an expected value. HasCondition looks only at the first form's path fields.
 */
namespace App.Notifications;
public class ComponentCondition
{
    public string Name { get; set; } = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    public string RegistryKey { get; set; } = string.Empty;

    public string Target { get; set; } = string.Empty;

    public string Expected { get; set; } = string.Empty;

    public bool HasCondition()
    {
        return !string.IsNullOrEmpty(FilePath) || !string.IsNullOrEmpty(RegistryKey);
    }
}
