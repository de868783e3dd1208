/*
 * Holds the current theme configuration and notifies subscribers when it is replaced. ApplyTheme
 * and ResetTheme store the new config before invoking the change delegate, so handlers that call
 * GetThemeConfig see the new value. Subscription changes use lock-free compare-and-swap loops.
 */
using System;
using System.Threading;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.Models;

namespace App.Installer {
    public class ThemeManager : IThemeService {
        private readonly ILogger? logger;

        /// <summary>
        /// Combined multicast delegate of all subscribers; null when none are registered.
        /// </summary>
        private Action? themeChanged;

        private ThemeConfig themeConfig = new ThemeConfig();

        public ThemeManager(ILogger? logger = null) {
            this.logger = logger;
        }

        public ThemeConfig GetThemeConfig() {
            return this.themeConfig;
        }

        private void SetThemeConfig(ThemeConfig config) {
            this.themeConfig = config;
        }

        public void AddThemeChangedHandler(Action handler) {
            Action? current;
            Action? updated;
            // Retries when another thread replaced the delegate between the read and the exchange,
            // so concurrent additions are not lost.
            do {
                current = this.themeChanged;
                updated = (Action?)Delegate.Combine(current, handler);
            } while (Interlocked.CompareExchange(ref this.themeChanged, updated, current) != current);
        }

        public void RemoveThemeChangedHandler(Action handler) {
            Action? current;
            Action? updated;
            do {
                current = this.themeChanged;
                // Removes the last matching registration; an unregistered handler leaves the list
                // unchanged.
                updated = (Action?)Delegate.Remove(current, handler);
            } while (Interlocked.CompareExchange(ref this.themeChanged, updated, current) != current);
        }

        public void LogThemeMessage() {
            var logger = this.logger;
            if (logger != null) {
                logger.Log(BindingMetadata.Messages.ThemeMessage());
            }
        }

        public void ResetTheme() {
            this.SetThemeConfig(new ThemeConfig());
            // Reading into a local means a concurrent removal cannot null the field between check
            // and call.
            var handler = this.themeChanged;
            if (handler != null) {
                handler();
            }
        }

        public void ApplyTheme(ThemeConfig config) {
            this.SetThemeConfig(config);
            var action = this.themeChanged;
            if (action != null) {
                action();
            }
        }
    }
}
