/*
 * Abstract base class that requires each subclass to supply its name through GetName.
 */
namespace App.Notifications
{
    public abstract class ManifestEntry
    {
        public abstract string GetName();
    }
}
