/*
 * A manifest entry holding one string, set through SetName and read through ItemValue; ToString
 * puts a fixed message in front of it.
 */
namespace App.Installer
{
    public class ValueItem : App.Notifications.ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nlk();
        public string ItemValue() => itemValue;
        public void SetName(string value) => itemValue = value;
        public override string ToString() => BindingMetadata.Messages.nll() + ItemValue();
        private string itemValue = string.Empty;
    }
}
