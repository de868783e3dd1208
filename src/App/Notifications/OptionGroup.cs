/*
 * A group of options whose SelectedOption drives each option's IsChosen flag. Load fills it from
 * the manifest, and CollectSelectedFiles looks options up through FindOption.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using App.Installer;
using Messages = BindingMetadata.Messages;

namespace App.Notifications;
public class OptionGroup : ObservableObject
{
    private string selectedOption = Messages.lck();

    public string Name { get; set; } = string.Empty;

    public string Title { get; set; } = Messages.lcj();

    public string Tooltip { get; set; } = string.Empty;

    public bool IsEnabled { get; set; } = true;

    public string DefaultOption { get; set; } = Messages.lck();

    public string Value { get; set; } = string.Empty;

    public List<OptionItem> Options { get; set; } = new();

    public string SelectedOption
    {
        get
        {
            return selectedOption;
        }
        set
        {
            // Only on an actual change, each option whose name matches the value
            // case-insensitively is marked chosen and every other option is cleared. A value that
            // matches no option clears them all.
            if (SetProperty(ref selectedOption, value, Messages.lci()))
            {
                foreach (OptionItem option in Options)
                {
                    option.IsChosen = string.Equals(option.Name, value, StringComparison.OrdinalIgnoreCase);
                }
            }
        }
    }

    public OptionItem? FindOption(string name)
    {
        // Returns the first case-insensitive name match, or null.
        return Options.Find((OptionItem option) => string.Equals(option.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
