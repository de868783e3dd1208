/*
 * A manifest entry holding a label string; GetName returns a fixed message, and ToString puts
 * another fixed message in front of the label.
 */
namespace App.Installer
{
    public class LabelItem : App.Notifications.ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nlm();
        public string ItemLabel() => itemLabel;
        public void SetLabel(string label) => itemLabel = label;
        public override string ToString() => BindingMetadata.Messages.nln() + ItemLabel();
        private string itemLabel = string.Empty;
    }
}
