namespace GTA5ModInstaller.Models;

/// <summary>A row of the dashboard's core-mod action list.</summary>
public class DashboardModItemModel
{
}
