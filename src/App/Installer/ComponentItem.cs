/*
 * A selectable installer component. IsIncluded reads true whenever IsSelected is true, and only
 * IsIncluded raises a property notification.
 */
using App.Notifications;
using Messages = BindingMetadata.Messages;

namespace App.Installer;
public class ComponentItem : ComponentBase
{
    public bool IsSelected { get; set; }

    public bool IsRequired { get; set; }

    public bool IsIncluded
    {
        get
        {
            return IsSelected || isIncluded;
        }
        set
        {
            _ = SetProperty(ref isIncluded, value, Messages.juj());
        }
    }

    private bool isIncluded;
}
