/*
 * Defines reading, resetting and applying a theme config, and registering a change handler.
 */
using System;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IThemeService
{
    ThemeConfig GetThemeConfig();
    void ResetTheme();
    void ApplyTheme(ThemeConfig config);
    void AddThemeChangedHandler(Action handler);
}
