/*
 * An option inside a group. Its IsChosen flag raises a change notification, and OptionGroup sets
 * that flag.
 */
using App.Notifications;
using Messages = BindingMetadata.Messages;

namespace App.Installer;
public class OptionItem : ComponentBase
{
    public bool IsChosen
    {
        get
        {
            return isChosen;
        }
        set
        {
            _ = SetProperty(ref isChosen, value, Messages.juj());
        }
    }

    private bool isChosen;
}
