/*
 * Holds chosen component names and per-group option choices, both keyed case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace App.Notifications;
public class SelectionState
{
    public HashSet<string> SelectedNames { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, string> Choices { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
