/*
 * Holds data shared by components and options: names, an identifier, parsed conditions, and file
 * references kept as raw manifest XML nodes and folder path strings until they are expanded.
 */
using System.Collections.Generic;
using System.Xml;
using CommunityToolkit.Mvvm.ComponentModel;

namespace App.Notifications;
public abstract class ComponentBase : ObservableObject
{
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Identifier { get; set; } = string.Empty;

    public List<ComponentCondition> Conditions { get; set; } = new();

    public List<XmlNode> XmlSources { get; set; } = new();

    public List<string> FolderPaths { get; set; } = new();
}
