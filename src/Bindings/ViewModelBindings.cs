/*
 * Gives Avalonia's binding engine property accessors that need no reflection, one IPropertyInfo
 * per bound property on MainViewModel, CrashHistoryEntry, LoginViewModel, BaseViewModel,
 * AddonManagerViewModel and VehicleModItem. Each public ...Info method builds a ClrPropertyInfo
 * the first time it is called and keeps it in its own static CachedPropertyInfo field. The
 * ClrPropertyInfo is made from a name returned by BindingMetadata.Messages, a private static
 * getter, an optional private static setter and the declared property type. The getters and
 * setters take the target and value as object and cast them, so a binding handed the wrong source
 * type fails with an InvalidCastException. Infos built with a null setter, which covers every
 * command and several display values, can only be read.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.ViewModels;
using System.Collections.ObjectModel;
using System.Security.Cryptography;

namespace Bindings
{
    internal partial class ViewModelBindings
    {
        /// <summary>
        /// Setter delegate for ReferralModalStatusMessageInfo. The binding engine passes the source
        /// object and the new value as object. A null value is stored as null, because a reference
        /// cast of null succeeds.
        /// </summary>
        private static void SetReferralModalStatusMessage(object instance, object value)
        {
            ((MainViewModel)instance).ReferralModalStatusMessage = (string)value;
        }

        /// <summary>
        /// Returns the accessor for MainViewModel.ReferralModalStatusMessage. On the first call the
        /// cache field is null, so a ClrPropertyInfo is built, stored and returned. Every later
        /// call returns that same stored object. Each other ...Info method below follows these same
        /// check, build, store and return steps with its own field.
        /// </summary>
        public static IPropertyInfo ReferralModalStatusMessageInfo()
        {
            IPropertyInfo result;
            // The assignment inside the condition loads the cache field into result and tests it
            // in one step. A filled cache skips construction entirely.
            if ((result = ViewModelBindings.CachedPropertyInfo056) == null)
            {
                // The arguments are, in order: the property name returned by
                // BindingMetadata.Messages.khi(), the getter, the setter and typeof(string) as the
                // declared type. The chained assignment writes the new object to the cache field
                // and to result together.
                result = (ViewModelBindings.CachedPropertyInfo056 = new ClrPropertyInfo(BindingMetadata.Messages.khi(), new Func<object, object>(ViewModelBindings.GetReferralModalStatusMessage), new Action<object, object>(ViewModelBindings.SetReferralModalStatusMessage), typeof(string)));
            }
            // Both branches end here holding the cached object, so callers always get the instance
            // stored in the field.
            return result;
        }

        /// <summary>
        /// Passes null as the setter, so the info exposes OpenRegisterPageCommand for reading only.
        /// A view can bind a Command property to it but cannot write a value back. The declared
        /// type is IRelayCommand.
        /// </summary>
        public static IPropertyInfo OpenRegisterPageCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo057) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo057 = new ClrPropertyInfo(BindingMetadata.Messages.llh(), new Func<object, object>(ViewModelBindings.GetOpenRegisterPageCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the command object itself; whatever the binding feeds it to is what invokes it.
        /// </summary>
        private static object GetOpenRegisterPageCommand(object instance)
        {
            return ((MainViewModel)instance).OpenRegisterPageCommand;
        }

        /// <summary>
        /// Unboxes value to bool. A null value throws NullReferenceException and a boxed value of
        /// another type throws InvalidCastException, so a two-way binding must deliver a real bool.
        /// </summary>
        private static void SetIsOnlineNoticeModalOpen(object instance, object value)
        {
            ((MainViewModel)instance).IsOnlineNoticeModalOpen = (bool)value;
        }

        /// <summary>
        /// Read-write accessor for MainViewModel.IsOnlineNoticeModalOpen, declared as bool so the
        /// binding layer knows which type it reads and writes.
        /// </summary>
        public static IPropertyInfo IsOnlineNoticeModalOpenInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo058) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo058 = new ClrPropertyInfo(BindingMetadata.Messages.kie(), new Func<object, object>(ViewModelBindings.GetIsOnlineNoticeModalOpen), new Action<object, object>(ViewModelBindings.SetIsOnlineNoticeModalOpen), typeof(bool)));
            }
            return result;
        }

        private static object GetIsOnlineNoticeModalOpen(object instance)
        {
            // The bool is boxed on return, because the Func<object, object> getter signature needs
            // an object.
            return ((MainViewModel)instance).IsOnlineNoticeModalOpen;
        }

        /// <summary>
        /// Stores the badge background exactly as the string it arrives as. This accessor does no
        /// colour parsing.
        /// </summary>
        private static void SetOnlineNoticeBadgeBg(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeBadgeBg = (string)value;
        }

        /// <summary>
        /// Read-write accessor for OnlineNoticeBadgeBg, named by BindingMetadata.Messages.kil() and
        /// declared as string.
        /// </summary>
        public static IPropertyInfo OnlineNoticeBadgeBgInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo059) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo059 = new ClrPropertyInfo(BindingMetadata.Messages.kil(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeBadgeBg), new Action<object, object>(ViewModelBindings.SetOnlineNoticeBadgeBg), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Reads the stored string back unchanged. A null value flows through to the binding as
        /// null.
        /// </summary>
        private static object GetOnlineNoticeBadgeBg(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeBadgeBg;
        }

        /// <summary>
        /// Same plain string store as the background setter, here for the badge border.
        /// </summary>
        private static void SetOnlineNoticeBadgeBorder(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeBadgeBorder = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeBadgeBorder. It has its own cache field,
        /// CachedPropertyInfo060, so it never shares an instance with the other badge accessors.
        /// </summary>
        public static IPropertyInfo OnlineNoticeBadgeBorderInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo060) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo060 = new ClrPropertyInfo(BindingMetadata.Messages.kim(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeBadgeBorder), new Action<object, object>(ViewModelBindings.SetOnlineNoticeBadgeBorder), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Getter for OnlineNoticeBadgeBorder. It casts to MainViewModel, so a CrashHistoryEntry
        /// passed here throws even though that class has a similar BadgeBorder.
        /// </summary>
        private static object GetOnlineNoticeBadgeBorder(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeBadgeBorder;
        }

        /// <summary>
        /// Writes the badge caption string onto MainViewModel.
        /// </summary>
        private static void SetOnlineNoticeBadgeText(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeBadgeText = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeBadgeText.
        /// </summary>
        public static IPropertyInfo OnlineNoticeBadgeTextInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo061) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo061 = new ClrPropertyInfo(BindingMetadata.Messages.kik(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeBadgeText), new Action<object, object>(ViewModelBindings.SetOnlineNoticeBadgeText), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the badge caption as held by the view model.
        /// </summary>
        private static object GetOnlineNoticeBadgeText(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeBadgeText;
        }

        /// <summary>
        /// Writes the badge foreground string onto MainViewModel.
        /// </summary>
        private static void SetOnlineNoticeBadgeFg(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeBadgeFg = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeBadgeFg. Together with the Bg, Border and
        /// Text accessors above, it covers the notice badge properties bound through this class.
        /// </summary>
        public static IPropertyInfo OnlineNoticeBadgeFgInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo062) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo062 = new ClrPropertyInfo(BindingMetadata.Messages.kin(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeBadgeFg), new Action<object, object>(ViewModelBindings.SetOnlineNoticeBadgeFg), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the foreground string unchanged.
        /// </summary>
        private static object GetOnlineNoticeBadgeFg(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeBadgeFg;
        }

        /// <summary>
        /// Read-only accessor whose declared type is IAsyncRelayCommand rather than IRelayCommand.
        /// This matches the type of the value the getter returns.
        /// </summary>
        public static IPropertyInfo CloseOnlineNoticeModalCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo063) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo063 = new ClrPropertyInfo(BindingMetadata.Messages.lli(), new Func<object, object>(ViewModelBindings.GetCloseOnlineNoticeModalCommand), null, typeof(IAsyncRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns CloseOnlineNoticeModalCommand. Because there is no setter, the command instance
        /// can only be replaced by the view model itself.
        /// </summary>
        private static object GetCloseOnlineNoticeModalCommand(object instance)
        {
            return ((MainViewModel)instance).CloseOnlineNoticeModalCommand;
        }

        /// <summary>
        /// Writes the notice icon string onto MainViewModel.
        /// </summary>
        private static void SetOnlineNoticeIcon(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeIcon = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeIcon, named by
        /// BindingMetadata.Messages.kij().
        /// </summary>
        public static IPropertyInfo OnlineNoticeIconInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo064) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo064 = new ClrPropertyInfo(BindingMetadata.Messages.kij(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeIcon), new Action<object, object>(ViewModelBindings.SetOnlineNoticeIcon), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the icon string as stored.
        /// </summary>
        private static object GetOnlineNoticeIcon(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeIcon;
        }

        /// <summary>
        /// Writes the notice title string.
        /// </summary>
        private static void SetOnlineNoticeTitle(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeTitle = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeTitle.
        /// </summary>
        public static IPropertyInfo OnlineNoticeTitleInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo065) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo065 = new ClrPropertyInfo(BindingMetadata.Messages.kif(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeTitle), new Action<object, object>(ViewModelBindings.SetOnlineNoticeTitle), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the title string as stored.
        /// </summary>
        private static object GetOnlineNoticeTitle(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeTitle;
        }

        /// <summary>
        /// Writes the notice message string.
        /// </summary>
        private static void SetOnlineNoticeMessage(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeMessage = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeMessage.
        /// </summary>
        public static IPropertyInfo OnlineNoticeMessageInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo066) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo066 = new ClrPropertyInfo(BindingMetadata.Messages.kig(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeMessage), new Action<object, object>(ViewModelBindings.SetOnlineNoticeMessage), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the message string as stored.
        /// </summary>
        private static object GetOnlineNoticeMessage(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeMessage;
        }

        /// <summary>
        /// Unboxing cast again. With a null value, for example from a binding that has not resolved
        /// yet, it throws rather than storing false.
        /// </summary>
        private static void SetHasOnlineNoticeDetail(object instance, object value)
        {
            ((MainViewModel)instance).HasOnlineNoticeDetail = (bool)value;
        }

        /// <summary>
        /// Read-write bool accessor for HasOnlineNoticeDetail. A view can use it to decide whether
        /// the detail text is shown.
        /// </summary>
        public static IPropertyInfo HasOnlineNoticeDetailInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo067) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo067 = new ClrPropertyInfo(BindingMetadata.Messages.kir(), new Func<object, object>(ViewModelBindings.GetHasOnlineNoticeDetail), new Action<object, object>(ViewModelBindings.SetHasOnlineNoticeDetail), typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the flag for the binding engine.
        /// </summary>
        private static object GetHasOnlineNoticeDetail(object instance)
        {
            return ((MainViewModel)instance).HasOnlineNoticeDetail;
        }

        /// <summary>
        /// Writes the detail string. This does not change HasOnlineNoticeDetail; each has its own
        /// setter.
        /// </summary>
        private static void SetOnlineNoticeDetail(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeDetail = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeDetail.
        /// </summary>
        public static IPropertyInfo OnlineNoticeDetailInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo068) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo068 = new ClrPropertyInfo(BindingMetadata.Messages.kih(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeDetail), new Action<object, object>(ViewModelBindings.SetOnlineNoticeDetail), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the detail string as stored.
        /// </summary>
        private static object GetOnlineNoticeDetail(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeDetail;
        }

        /// <summary>
        /// Writes the notice button caption.
        /// </summary>
        private static void SetOnlineNoticeButtonText(object instance, object value)
        {
            ((MainViewModel)instance).OnlineNoticeButtonText = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for OnlineNoticeButtonText.
        /// </summary>
        public static IPropertyInfo OnlineNoticeButtonTextInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo069) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo069 = new ClrPropertyInfo(BindingMetadata.Messages.kio(), new Func<object, object>(ViewModelBindings.GetOnlineNoticeButtonText), new Action<object, object>(ViewModelBindings.SetOnlineNoticeButtonText), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the button caption as stored.
        /// </summary>
        private static object GetOnlineNoticeButtonText(object instance)
        {
            return ((MainViewModel)instance).OnlineNoticeButtonText;
        }

        /// <summary>
        /// Read-only accessor for ExecuteOnlineNoticeActionCommand, declared as IAsyncRelayCommand.
        /// </summary>
        public static IPropertyInfo ExecuteOnlineNoticeActionCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo070) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo070 = new ClrPropertyInfo(BindingMetadata.Messages.llj(), new Func<object, object>(ViewModelBindings.GetExecuteOnlineNoticeActionCommand), null, typeof(IAsyncRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the command instance from MainViewModel.
        /// </summary>
        private static object GetExecuteOnlineNoticeActionCommand(object instance)
        {
            return ((MainViewModel)instance).ExecuteOnlineNoticeActionCommand;
        }

        /// <summary>
        /// The first accessor here over CrashHistoryEntry instead of a view model. It has no
        /// setter, so FormattedTime can only be read, from the entry to the view.
        /// </summary>
        public static IPropertyInfo FormattedTimeInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo071) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo071 = new ClrPropertyInfo(BindingMetadata.Messages.llk(), new Func<object, object>(ViewModelBindings.GetFormattedTime), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Casts to CrashHistoryEntry. Calling it with a MainViewModel throws InvalidCastException,
        /// so this info must only be used with crash entry items.
        /// </summary>
        private static object GetFormattedTime(object instance)
        {
            return ((CrashHistoryEntry)instance).FormattedTime;
        }

        /// <summary>
        /// Read-only string accessor for CrashHistoryEntry.BadgeBg.
        /// </summary>
        public static IPropertyInfo BadgeBgInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo072) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo072 = new ClrPropertyInfo(BindingMetadata.Messages.lll(), new Func<object, object>(ViewModelBindings.GetBadgeBg), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the entry's badge background string.
        /// </summary>
        private static object GetBadgeBg(object instance)
        {
            return ((CrashHistoryEntry)instance).BadgeBg;
        }

        /// <summary>
        /// Read-only string accessor for CrashHistoryEntry.BadgeBorder.
        /// </summary>
        public static IPropertyInfo BadgeBorderInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo073) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo073 = new ClrPropertyInfo(BindingMetadata.Messages.llm(), new Func<object, object>(ViewModelBindings.GetBadgeBorder), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the entry's badge border string.
        /// </summary>
        private static object GetBadgeBorder(object instance)
        {
            return ((CrashHistoryEntry)instance).BadgeBorder;
        }

        /// <summary>
        /// SeverityLevel is read-write, while the BadgeBg, BadgeBorder and BadgeFg accessors around
        /// it get no setter. Of these properties, only SeverityLevel can be written through a
        /// binding.
        /// </summary>
        public static IPropertyInfo SeverityLevelInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo074) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo074 = new ClrPropertyInfo(BindingMetadata.Messages.lln(), new Func<object, object>(ViewModelBindings.GetSeverityLevel), new Action<object, object>(ViewModelBindings.SetSeverityLevel), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the severity string stored on the entry.
        /// </summary>
        private static object GetSeverityLevel(object instance)
        {
            return ((CrashHistoryEntry)instance).SeverityLevel;
        }

        /// <summary>
        /// Writes the severity string onto the entry. Null is allowed by the reference cast.
        /// </summary>
        private static void SetSeverityLevel(object instance, object value)
        {
            ((CrashHistoryEntry)instance).SeverityLevel = (string)value;
        }

        /// <summary>
        /// Read-only string accessor for CrashHistoryEntry.BadgeFg.
        /// </summary>
        public static IPropertyInfo BadgeFgInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo075) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo075 = new ClrPropertyInfo(BindingMetadata.Messages.llo(), new Func<object, object>(ViewModelBindings.GetBadgeFg), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the entry's badge foreground string.
        /// </summary>
        private static object GetBadgeFg(object instance)
        {
            return ((CrashHistoryEntry)instance).BadgeFg;
        }

        /// <summary>
        /// Read-write string accessor for CrashHistoryEntry.ExceptionCode. The code is kept as a
        /// string, so this accessor does no numeric formatting.
        /// </summary>
        public static IPropertyInfo ExceptionCodeInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo076) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo076 = new ClrPropertyInfo(BindingMetadata.Messages.llp(), new Func<object, object>(ViewModelBindings.GetExceptionCode), new Action<object, object>(ViewModelBindings.SetExceptionCode), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the exception code string as stored.
        /// </summary>
        private static object GetExceptionCode(object instance)
        {
            return ((CrashHistoryEntry)instance).ExceptionCode;
        }

        /// <summary>
        /// Writes the exception code string onto the entry.
        /// </summary>
        private static void SetExceptionCode(object instance, object value)
        {
            ((CrashHistoryEntry)instance).ExceptionCode = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for CrashHistoryEntry.ProcessName.
        /// </summary>
        public static IPropertyInfo ProcessNameInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo077) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo077 = new ClrPropertyInfo(BindingMetadata.Messages.llq(), new Func<object, object>(ViewModelBindings.GetProcessName), new Action<object, object>(ViewModelBindings.SetProcessName), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the process name string.
        /// </summary>
        private static object GetProcessName(object instance)
        {
            return ((CrashHistoryEntry)instance).ProcessName;
        }

        /// <summary>
        /// Writes the process name string.
        /// </summary>
        private static void SetProcessName(object instance, object value)
        {
            ((CrashHistoryEntry)instance).ProcessName = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for CrashHistoryEntry.SummaryTitle.
        /// </summary>
        public static IPropertyInfo SummaryTitleInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo078) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo078 = new ClrPropertyInfo(BindingMetadata.Messages.llr(), new Func<object, object>(ViewModelBindings.GetSummaryTitle), new Action<object, object>(ViewModelBindings.SetSummaryTitle), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the summary title string.
        /// </summary>
        private static object GetSummaryTitle(object instance)
        {
            return ((CrashHistoryEntry)instance).SummaryTitle;
        }

        /// <summary>
        /// Writes the summary title string.
        /// </summary>
        private static void SetSummaryTitle(object instance, object value)
        {
            ((CrashHistoryEntry)instance).SummaryTitle = (string)value;
        }

        /// <summary>
        /// Read-only string accessor for CrashHistoryEntry.DisplayCulprit. With no setter, a
        /// two-way binding cannot write to it.
        /// </summary>
        public static IPropertyInfo DisplayCulpritInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo079) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo079 = new ClrPropertyInfo(BindingMetadata.Messages.lls(), new Func<object, object>(ViewModelBindings.GetDisplayCulprit), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the entry's DisplayCulprit value.
        /// </summary>
        private static object GetDisplayCulprit(object instance)
        {
            return ((CrashHistoryEntry)instance).DisplayCulprit;
        }

        /// <summary>
        /// Read-only string accessor for CrashHistoryEntry.DisplayLocation.
        /// </summary>
        public static IPropertyInfo DisplayLocationInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo080) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo080 = new ClrPropertyInfo(BindingMetadata.Messages.llt(), new Func<object, object>(ViewModelBindings.GetDisplayLocation), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the entry's DisplayLocation value.
        /// </summary>
        private static object GetDisplayLocation(object instance)
        {
            return ((CrashHistoryEntry)instance).DisplayLocation;
        }

        /// <summary>
        /// Switches to LoginViewModel as the source type. This is a read-only IRelayCommand
        /// accessor for ExitCommand.
        /// </summary>
        public static IPropertyInfo ExitCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo081) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo081 = new ClrPropertyInfo(BindingMetadata.Messages.llu(), new Func<object, object>(ViewModelBindings.GetExitCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Casts to LoginViewModel, so this getter cannot be used against MainViewModel.
        /// </summary>
        private static object GetExitCommand(object instance)
        {
            return ((LoginViewModel)instance).ExitCommand;
        }

        /// <summary>
        /// Writes the machine identifier string onto LoginViewModel. This is a plain assignment
        /// with no formatting or checks.
        /// </summary>
        private static void SetMachineHwid(object instance, object value)
        {
            ((LoginViewModel)instance).MachineHwid = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for LoginViewModel.MachineHwid.
        /// </summary>
        public static IPropertyInfo MachineHwidInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo082) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo082 = new ClrPropertyInfo(BindingMetadata.Messages.kgg(), new Func<object, object>(ViewModelBindings.GetMachineHwid), new Action<object, object>(ViewModelBindings.SetMachineHwid), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the machine identifier string as stored.
        /// </summary>
        private static object GetMachineHwid(object instance)
        {
            return ((LoginViewModel)instance).MachineHwid;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for CopyHwidCommand.
        /// </summary>
        public static IPropertyInfo CopyHwidCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo083) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo083 = new ClrPropertyInfo(BindingMetadata.Messages.llv(), new Func<object, object>(ViewModelBindings.GetCopyHwidCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the copy command instance.
        /// </summary>
        private static object GetCopyHwidCommand(object instance)
        {
            return ((LoginViewModel)instance).CopyHwidCommand;
        }

        /// <summary>
        /// Read-only string accessor for EmailEyeIcon. It has no setter, so a view can show it but
        /// not change it; IsMaskEmail is what can be written.
        /// </summary>
        public static IPropertyInfo EmailEyeIconInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo084) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo084 = new ClrPropertyInfo(BindingMetadata.Messages.llw(), new Func<object, object>(ViewModelBindings.GetEmailEyeIcon), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the email eye icon string.
        /// </summary>
        private static object GetEmailEyeIcon(object instance)
        {
            return ((LoginViewModel)instance).EmailEyeIcon;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for ToggleMaskEmailCommand.
        /// </summary>
        public static IPropertyInfo ToggleMaskEmailCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo085) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo085 = new ClrPropertyInfo(BindingMetadata.Messages.llx(), new Func<object, object>(ViewModelBindings.GetToggleMaskEmailCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the toggle command instance.
        /// </summary>
        private static object GetToggleMaskEmailCommand(object instance)
        {
            return ((LoginViewModel)instance).ToggleMaskEmailCommand;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for SecurePasteEmailCommand.
        /// </summary>
        public static IPropertyInfo SecurePasteEmailCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo086) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo086 = new ClrPropertyInfo(BindingMetadata.Messages.lly(), new Func<object, object>(ViewModelBindings.GetSecurePasteEmailCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the paste command instance for the email field.
        /// </summary>
        private static object GetSecurePasteEmailCommand(object instance)
        {
            return ((LoginViewModel)instance).SecurePasteEmailCommand;
        }

        /// <summary>
        /// Read-write string accessor for LoginViewModel.Email, named by
        /// BindingMetadata.Messages.kge(). A text box bound two-way writes through SetEmail.
        /// </summary>
        public static IPropertyInfo EmailInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo087) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo087 = new ClrPropertyInfo(BindingMetadata.Messages.kge(), new Func<object, object>(ViewModelBindings.GetEmail), new Action<object, object>(ViewModelBindings.SetEmail), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the email string as held by the view model.
        /// </summary>
        private static object GetEmail(object instance)
        {
            return ((LoginViewModel)instance).Email;
        }

        /// <summary>
        /// Writes the typed email text. The cast accepts null and does no trimming or validation.
        /// </summary>
        private static void SetEmail(object instance, object value)
        {
            ((LoginViewModel)instance).Email = (string)value;
        }

        /// <summary>
        /// Read-write bool accessor for IsMaskEmail.
        /// </summary>
        public static IPropertyInfo IsMaskEmailInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo088) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo088 = new ClrPropertyInfo(BindingMetadata.Messages.kgj(), new Func<object, object>(ViewModelBindings.GetIsMaskEmail), new Action<object, object>(ViewModelBindings.SetIsMaskEmail), typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the email mask flag.
        /// </summary>
        private static object GetIsMaskEmail(object instance)
        {
            return ((LoginViewModel)instance).IsMaskEmail;
        }

        /// <summary>
        /// Unboxes the email mask flag. Anything but a boxed bool throws.
        /// </summary>
        private static void SetIsMaskEmail(object instance, object value)
        {
            ((LoginViewModel)instance).IsMaskEmail = (bool)value;
        }

        /// <summary>
        /// Read-only string accessor for KeyEyeIcon, the key-field counterpart of EmailEyeIcon.
        /// </summary>
        public static IPropertyInfo KeyEyeIconInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo089) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo089 = new ClrPropertyInfo(BindingMetadata.Messages.llz(), new Func<object, object>(ViewModelBindings.GetKeyEyeIcon), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the key eye icon string.
        /// </summary>
        private static object GetKeyEyeIcon(object instance)
        {
            return ((LoginViewModel)instance).KeyEyeIcon;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for ToggleMaskKeyCommand.
        /// </summary>
        public static IPropertyInfo ToggleMaskKeyCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo090) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo090 = new ClrPropertyInfo(BindingMetadata.Messages.lma(), new Func<object, object>(ViewModelBindings.GetToggleMaskKeyCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the key mask toggle command.
        /// </summary>
        private static object GetToggleMaskKeyCommand(object instance)
        {
            return ((LoginViewModel)instance).ToggleMaskKeyCommand;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for SecurePasteKeyCommand.
        /// </summary>
        public static IPropertyInfo SecurePasteKeyCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo091) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo091 = new ClrPropertyInfo(BindingMetadata.Messages.lmb(), new Func<object, object>(ViewModelBindings.GetSecurePasteKeyCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the paste command instance for the key field.
        /// </summary>
        private static object GetSecurePasteKeyCommand(object instance)
        {
            return ((LoginViewModel)instance).SecurePasteKeyCommand;
        }

        /// <summary>
        /// Read-write string accessor for LoginViewModel.LicenseKey.
        /// </summary>
        public static IPropertyInfo LicenseKeyInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo092) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo092 = new ClrPropertyInfo(BindingMetadata.Messages.kgf(), new Func<object, object>(ViewModelBindings.GetLicenseKey), new Action<object, object>(ViewModelBindings.SetLicenseKey), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the license key string as stored.
        /// </summary>
        private static object GetLicenseKey(object instance)
        {
            return ((LoginViewModel)instance).LicenseKey;
        }

        /// <summary>
        /// Writes the license key text as received, with no trimming or format check in this
        /// accessor.
        /// </summary>
        private static void SetLicenseKey(object instance, object value)
        {
            ((LoginViewModel)instance).LicenseKey = (string)value;
        }

        /// <summary>
        /// Read-write bool accessor for IsMaskKey.
        /// </summary>
        public static IPropertyInfo IsMaskKeyInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo093) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo093 = new ClrPropertyInfo(BindingMetadata.Messages.kgk(), new Func<object, object>(ViewModelBindings.GetIsMaskKey), new Action<object, object>(ViewModelBindings.SetIsMaskKey), typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the key mask flag.
        /// </summary>
        private static object GetIsMaskKey(object instance)
        {
            return ((LoginViewModel)instance).IsMaskKey;
        }

        /// <summary>
        /// Unboxes the key mask flag. A null value throws NullReferenceException.
        /// </summary>
        private static void SetIsMaskKey(object instance, object value)
        {
            ((LoginViewModel)instance).IsMaskKey = (bool)value;
        }

        /// <summary>
        /// Read-write bool accessor for IsRememberMe, for example behind a check box.
        /// </summary>
        public static IPropertyInfo IsRememberMeInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo094) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo094 = new ClrPropertyInfo(BindingMetadata.Messages.kgi(), new Func<object, object>(ViewModelBindings.GetIsRememberMe), new Action<object, object>(ViewModelBindings.SetIsRememberMe), typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the remember-me flag.
        /// </summary>
        private static object GetIsRememberMe(object instance)
        {
            return ((LoginViewModel)instance).IsRememberMe;
        }

        /// <summary>
        /// Unboxes the remember-me flag. A check box that can be indeterminate would send null and
        /// make this throw.
        /// </summary>
        private static void SetIsRememberMe(object instance, object value)
        {
            ((LoginViewModel)instance).IsRememberMe = (bool)value;
        }

        /// <summary>
        /// Read-only bool accessor for HasError. Only ErrorMessage below has a setter here, so any
        /// link between the two is up to LoginViewModel.
        /// </summary>
        public static IPropertyInfo HasErrorInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo095) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo095 = new ClrPropertyInfo(BindingMetadata.Messages.lmc(), new Func<object, object>(ViewModelBindings.GetHasError), null, typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes HasError for the binding engine.
        /// </summary>
        private static object GetHasError(object instance)
        {
            return ((LoginViewModel)instance).HasError;
        }

        /// <summary>
        /// Read-write string accessor for LoginViewModel.ErrorMessage.
        /// </summary>
        public static IPropertyInfo ErrorMessageInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo096) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo096 = new ClrPropertyInfo(BindingMetadata.Messages.kgh(), new Func<object, object>(ViewModelBindings.GetErrorMessage), new Action<object, object>(ViewModelBindings.SetErrorMessage), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the error message string.
        /// </summary>
        private static object GetErrorMessage(object instance)
        {
            return ((LoginViewModel)instance).ErrorMessage;
        }

        /// <summary>
        /// Writes the error message string.
        /// </summary>
        private static void SetErrorMessage(object instance, object value)
        {
            ((LoginViewModel)instance).ErrorMessage = (string)value;
        }

        /// <summary>
        /// Casts to BaseViewModel, so this one setter works for any object whose runtime type is
        /// BaseViewModel or derives from it.
        /// </summary>
        private static void SetIsBusy(object instance, object value)
        {
            ((BaseViewModel)instance).IsBusy = (bool)value;
        }

        /// <summary>
        /// Read-write bool accessor for BaseViewModel.IsBusy. The same cached info can serve any
        /// source of that base type.
        /// </summary>
        public static IPropertyInfo IsBusyInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo097) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo097 = new ClrPropertyInfo(BindingMetadata.Messages.jzl(), new Func<object, object>(ViewModelBindings.GetIsBusy), new Action<object, object>(ViewModelBindings.SetIsBusy), typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes IsBusy. The cast to BaseViewModel still fails for an unrelated source type.
        /// </summary>
        private static object GetIsBusy(object instance)
        {
            return ((BaseViewModel)instance).IsBusy;
        }

        /// <summary>
        /// Writes StatusMessage through the BaseViewModel type.
        /// </summary>
        private static void SetStatusMessage(object instance, object value)
        {
            ((BaseViewModel)instance).StatusMessage = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for BaseViewModel.StatusMessage, named by
        /// BindingMetadata.Messages.jvr().
        /// </summary>
        public static IPropertyInfo StatusMessageInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo098) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo098 = new ClrPropertyInfo(BindingMetadata.Messages.jvr(), new Func<object, object>(ViewModelBindings.GetStatusMessage), new Action<object, object>(ViewModelBindings.SetStatusMessage), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns StatusMessage through the BaseViewModel type.
        /// </summary>
        private static object GetStatusMessage(object instance)
        {
            return ((BaseViewModel)instance).StatusMessage;
        }

        /// <summary>
        /// Read-only accessor for LoginCommand, declared as IAsyncRelayCommand.
        /// </summary>
        public static IPropertyInfo LoginCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo099) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo099 = new ClrPropertyInfo(BindingMetadata.Messages.lmd(), new Func<object, object>(ViewModelBindings.GetLoginCommand), null, typeof(IAsyncRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the login command from LoginViewModel.
        /// </summary>
        private static object GetLoginCommand(object instance)
        {
            return ((LoginViewModel)instance).LoginCommand;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for RegisterAccountCommand. Its declared type is
        /// synchronous, unlike LoginCommand.
        /// </summary>
        public static IPropertyInfo RegisterAccountCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo100) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo100 = new ClrPropertyInfo(BindingMetadata.Messages.lme(), new Func<object, object>(ViewModelBindings.GetRegisterAccountCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the register command instance.
        /// </summary>
        private static object GetRegisterAccountCommand(object instance)
        {
            return ((LoginViewModel)instance).RegisterAccountCommand;
        }

        /// <summary>
        /// Read-only accessor for LoginFreeCommand, declared as IAsyncRelayCommand.
        /// </summary>
        public static IPropertyInfo LoginFreeCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo101) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo101 = new ClrPropertyInfo(BindingMetadata.Messages.lmf(), new Func<object, object>(ViewModelBindings.GetLoginFreeCommand), null, typeof(IAsyncRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the command instance from LoginViewModel.
        /// </summary>
        private static object GetLoginFreeCommand(object instance)
        {
            return ((LoginViewModel)instance).LoginFreeCommand;
        }

        /// <summary>
        /// Switches to AddonManagerViewModel. This is a read-write string accessor for
        /// CurrentSubView, so a binding can set the selected sub-view directly as well as through
        /// SelectSubViewCommand.
        /// </summary>
        public static IPropertyInfo CurrentSubViewInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo102) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo102 = new ClrPropertyInfo(BindingMetadata.Messages.jwh(), new Func<object, object>(ViewModelBindings.GetCurrentSubView), new Action<object, object>(ViewModelBindings.SetCurrentSubView), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the current sub-view string.
        /// </summary>
        private static object GetCurrentSubView(object instance)
        {
            return ((AddonManagerViewModel)instance).CurrentSubView;
        }

        /// <summary>
        /// Writes the sub-view string as received. This accessor does not check it against any list
        /// of allowed values.
        /// </summary>
        private static void SetCurrentSubView(object instance, object value)
        {
            ((AddonManagerViewModel)instance).CurrentSubView = (string)value;
        }

        /// <summary>
        /// Read-only accessor whose declared type is the generic IRelayCommand&lt;string&gt;. The
        /// command takes a string parameter, for example a CommandParameter set in markup.
        /// </summary>
        public static IPropertyInfo SelectSubViewCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo103) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo103 = new ClrPropertyInfo(BindingMetadata.Messages.lmg(), new Func<object, object>(ViewModelBindings.GetSelectSubViewCommand), null, typeof(IRelayCommand<string>)));
            }
            return result;
        }

        /// <summary>
        /// Returns the sub-view selection command.
        /// </summary>
        private static object GetSelectSubViewCommand(object instance)
        {
            return ((AddonManagerViewModel)instance).SelectSubViewCommand;
        }

        /// <summary>
        /// Unboxing to int needs a boxed int exactly. A boxed long such as 1L, or a double such as
        /// 1.0, throws InvalidCastException even though the number fits in an int.
        /// </summary>
        private static void SetSelectedTabIndex(object instance, object value)
        {
            ((AddonManagerViewModel)instance).SelectedTabIndex = (int)value;
        }

        /// <summary>
        /// Read-write int accessor for SelectedTabIndex. This accessor sets no range, so negative
        /// or large indexes pass through unchanged.
        /// </summary>
        public static IPropertyInfo SelectedTabIndexInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo104) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo104 = new ClrPropertyInfo(BindingMetadata.Messages.jwi(), new Func<object, object>(ViewModelBindings.GetSelectedTabIndex), new Action<object, object>(ViewModelBindings.SetSelectedTabIndex), typeof(int)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the tab index.
        /// </summary>
        private static object GetSelectedTabIndex(object instance)
        {
            return ((AddonManagerViewModel)instance).SelectedTabIndex;
        }

        /// <summary>
        /// Reference cast to VehicleModItem. Null is accepted and clears the active item; any other
        /// type throws.
        /// </summary>
        private static void SetActiveReviewVehicle(object instance, object value)
        {
            ((AddonManagerViewModel)instance).ActiveReviewVehicle = (VehicleModItem)value;
        }

        /// <summary>
        /// Read-write accessor for ActiveReviewVehicle, declared as VehicleModItem.
        /// </summary>
        public static IPropertyInfo ActiveReviewVehicleInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo105) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo105 = new ClrPropertyInfo(BindingMetadata.Messages.jys(), new Func<object, object>(ViewModelBindings.GetActiveReviewVehicle), new Action<object, object>(ViewModelBindings.SetActiveReviewVehicle), typeof(VehicleModItem)));
            }
            return result;
        }

        /// <summary>
        /// Returns the active VehicleModItem, or null when none is set.
        /// </summary>
        private static object GetActiveReviewVehicle(object instance)
        {
            return ((AddonManagerViewModel)instance).ActiveReviewVehicle;
        }

        /// <summary>
        /// Unboxes HasMultipleStagedVehicles. This setter does not read or change
        /// StagedVehiclesCount.
        /// </summary>
        private static void SetHasMultipleStagedVehicles(object instance, object value)
        {
            ((AddonManagerViewModel)instance).HasMultipleStagedVehicles = (bool)value;
        }

        /// <summary>
        /// Read-write bool accessor for HasMultipleStagedVehicles.
        /// </summary>
        public static IPropertyInfo HasMultipleStagedVehiclesInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo106) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo106 = new ClrPropertyInfo(BindingMetadata.Messages.jyq(), new Func<object, object>(ViewModelBindings.GetHasMultipleStagedVehicles), new Action<object, object>(ViewModelBindings.SetHasMultipleStagedVehicles), typeof(bool)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the multiple-staged flag.
        /// </summary>
        private static object GetHasMultipleStagedVehicles(object instance)
        {
            return ((AddonManagerViewModel)instance).HasMultipleStagedVehicles;
        }

        /// <summary>
        /// Read-only IRelayCommand accessor for OpenBatchVehicleModalCommand.
        /// </summary>
        public static IPropertyInfo OpenBatchVehicleModalCommandInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo107) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo107 = new ClrPropertyInfo(BindingMetadata.Messages.lmh(), new Func<object, object>(ViewModelBindings.GetOpenBatchVehicleModalCommand), null, typeof(IRelayCommand)));
            }
            return result;
        }

        /// <summary>
        /// Returns the batch modal command instance.
        /// </summary>
        private static object GetOpenBatchVehicleModalCommand(object instance)
        {
            return ((AddonManagerViewModel)instance).OpenBatchVehicleModalCommand;
        }

        /// <summary>
        /// Read-only int accessor for StagedVehiclesCount. With no setter, it can only be read
        /// through a binding.
        /// </summary>
        public static IPropertyInfo StagedVehiclesCountInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo108) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo108 = new ClrPropertyInfo(BindingMetadata.Messages.lmi(), new Func<object, object>(ViewModelBindings.GetStagedVehiclesCount), null, typeof(int)));
            }
            return result;
        }

        /// <summary>
        /// Boxes the staged count for the binding engine.
        /// </summary>
        private static object GetStagedVehiclesCount(object instance)
        {
            return ((AddonManagerViewModel)instance).StagedVehiclesCount;
        }

        /// <summary>
        /// The cast needs an ObservableCollection&lt;VehicleModItem&gt; or a subclass of it. A
        /// List&lt;VehicleModItem&gt;, or a collection of another element type, throws
        /// InvalidCastException. The setter replaces the collection reference itself, not its
        /// contents.
        /// </summary>
        private static void SetCurrentStagedVehicles(object instance, object value)
        {
            ((AddonManagerViewModel)instance).CurrentStagedVehicles = (ObservableCollection<VehicleModItem>)value;
        }

        /// <summary>
        /// Read-write accessor for CurrentStagedVehicles, declared as
        /// ObservableCollection&lt;VehicleModItem&gt;.
        /// </summary>
        public static IPropertyInfo CurrentStagedVehiclesInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo109) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo109 = new ClrPropertyInfo(BindingMetadata.Messages.jyp(), new Func<object, object>(ViewModelBindings.GetCurrentStagedVehicles), new Action<object, object>(ViewModelBindings.SetCurrentStagedVehicles), typeof(ObservableCollection<VehicleModItem>)));
            }
            return result;
        }

        /// <summary>
        /// Returns the collection reference as held by the view model.
        /// </summary>
        private static object GetCurrentStagedVehicles(object instance)
        {
            return ((AddonManagerViewModel)instance).CurrentStagedVehicles;
        }

        /// <summary>
        /// Switches to VehicleModItem as the source type. This is a read-only string accessor for
        /// ModeIcon.
        /// </summary>
        public static IPropertyInfo ModeIconInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo110) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo110 = new ClrPropertyInfo(BindingMetadata.Messages.lmj(), new Func<object, object>(ViewModelBindings.GetModeIcon), null, typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Casts to VehicleModItem, so it applies only to vehicle items, for example the elements
        /// of CurrentStagedVehicles.
        /// </summary>
        private static object GetModeIcon(object instance)
        {
            return ((VehicleModItem)instance).ModeIcon;
        }

        /// <summary>
        /// Writes Name onto a VehicleModItem. Despite the general member name, the cast restricts
        /// this setter to that type.
        /// </summary>
        private static void SetName(object instance, object value)
        {
            ((VehicleModItem)instance).Name = (string)value;
        }

        /// <summary>
        /// Read-write string accessor for VehicleModItem.Name, named by
        /// BindingMetadata.Messages.jue().
        /// </summary>
        public static IPropertyInfo NameInfo()
        {
            IPropertyInfo result;
            if ((result = ViewModelBindings.CachedPropertyInfo111) == null)
            {
                result = (ViewModelBindings.CachedPropertyInfo111 = new ClrPropertyInfo(BindingMetadata.Messages.jue(), new Func<object, object>(ViewModelBindings.GetName), new Action<object, object>(ViewModelBindings.SetName), typeof(string)));
            }
            return result;
        }

        /// <summary>
        /// Returns the item's Name as stored.
        /// </summary>
        private static object GetName(object instance)
        {
            return ((VehicleModItem)instance).Name;
        }

        /// <summary>
        /// Cache slot for ReferralModalStatusMessageInfo. Each CachedPropertyInfo field from 056 to
        /// 111 backs exactly one ...Info method in this file. It holds null until that method's
        /// first call fills it.
        /// </summary>
        private static ClrPropertyInfo CachedPropertyInfo056;

        private static ClrPropertyInfo CachedPropertyInfo057;

        private static ClrPropertyInfo CachedPropertyInfo058;

        private static ClrPropertyInfo CachedPropertyInfo059;

        private static ClrPropertyInfo CachedPropertyInfo060;

        private static ClrPropertyInfo CachedPropertyInfo061;

        private static ClrPropertyInfo CachedPropertyInfo062;

        private static ClrPropertyInfo CachedPropertyInfo063;

        private static ClrPropertyInfo CachedPropertyInfo064;

        private static ClrPropertyInfo CachedPropertyInfo065;

        private static ClrPropertyInfo CachedPropertyInfo066;

        private static ClrPropertyInfo CachedPropertyInfo067;

        private static ClrPropertyInfo CachedPropertyInfo068;

        private static ClrPropertyInfo CachedPropertyInfo069;

        /// <summary>
        /// Cache slot for ExecuteOnlineNoticeActionCommandInfo, the last of the MainViewModel
        /// accessors; 071 starts the CrashHistoryEntry accessors.
        /// </summary>
        private static ClrPropertyInfo CachedPropertyInfo070;

        private static ClrPropertyInfo CachedPropertyInfo071;

        private static ClrPropertyInfo CachedPropertyInfo072;

        private static ClrPropertyInfo CachedPropertyInfo073;

        private static ClrPropertyInfo CachedPropertyInfo074;

        private static ClrPropertyInfo CachedPropertyInfo075;

        private static ClrPropertyInfo CachedPropertyInfo076;

        private static ClrPropertyInfo CachedPropertyInfo077;

        private static ClrPropertyInfo CachedPropertyInfo078;

        private static ClrPropertyInfo CachedPropertyInfo079;

        private static ClrPropertyInfo CachedPropertyInfo080;

        /// <summary>
        /// Cache slot for ExitCommandInfo, the first of the LoginViewModel accessors.
        /// </summary>
        private static ClrPropertyInfo CachedPropertyInfo081;

        private static ClrPropertyInfo CachedPropertyInfo082;

        private static ClrPropertyInfo CachedPropertyInfo083;

        private static ClrPropertyInfo CachedPropertyInfo084;

        private static ClrPropertyInfo CachedPropertyInfo085;

        private static ClrPropertyInfo CachedPropertyInfo086;

        private static ClrPropertyInfo CachedPropertyInfo087;

        private static ClrPropertyInfo CachedPropertyInfo088;

        private static ClrPropertyInfo CachedPropertyInfo089;

        private static ClrPropertyInfo CachedPropertyInfo090;

        private static ClrPropertyInfo CachedPropertyInfo091;

        private static ClrPropertyInfo CachedPropertyInfo092;

        private static ClrPropertyInfo CachedPropertyInfo093;

        private static ClrPropertyInfo CachedPropertyInfo094;

        private static ClrPropertyInfo CachedPropertyInfo095;

        private static ClrPropertyInfo CachedPropertyInfo096;

        /// <summary>
        /// Cache slot for IsBusyInfo, one of the two BaseViewModel accessors along with 098.
        /// </summary>
        private static ClrPropertyInfo CachedPropertyInfo097;

        private static ClrPropertyInfo CachedPropertyInfo098;

        private static ClrPropertyInfo CachedPropertyInfo099;

        private static ClrPropertyInfo CachedPropertyInfo100;

        private static ClrPropertyInfo CachedPropertyInfo101;

        /// <summary>
        /// Cache slot for CurrentSubViewInfo, the first of the AddonManagerViewModel accessors.
        /// </summary>
        private static ClrPropertyInfo CachedPropertyInfo102;

        private static ClrPropertyInfo CachedPropertyInfo103;

        private static ClrPropertyInfo CachedPropertyInfo104;

        private static ClrPropertyInfo CachedPropertyInfo105;

        private static ClrPropertyInfo CachedPropertyInfo106;

        private static ClrPropertyInfo CachedPropertyInfo107;

        private static ClrPropertyInfo CachedPropertyInfo108;

        private static ClrPropertyInfo CachedPropertyInfo109;

        private static ClrPropertyInfo CachedPropertyInfo110;

        /// <summary>
        /// Cache slot for NameInfo, the VehicleModItem.Name accessor and the last field used in
        /// this file.
        /// </summary>
        private static ClrPropertyInfo CachedPropertyInfo111;
    }
}
