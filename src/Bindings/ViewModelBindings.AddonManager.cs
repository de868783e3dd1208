/*
 * Supplies Avalonia data binding with property accessors for the add-on manager view model and its
 * map, weapon, script, vehicle and ped item models. Each bound property has a static reader that
 * casts the untyped instance to its declaring type and returns the property boxed as object.
 * Writable properties also get a writer that casts or unboxes the incoming value before assigning
 * it. A public factory per property wraps these delegates, a name taken from
 * BindingMetadata.Messages and a declared value type in a ClrPropertyInfo. It builds that object
 * on the first call and keeps it in a numbered static cache field, so later calls hand back the
 * same instance and no call order is required.
 */
namespace Bindings
{
    using System;
    using Avalonia;
    using Avalonia.Data;
    using Avalonia.Data.Core;
    using Avalonia.Metadata;
    using Avalonia.Platform;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Interactivity;
    using Avalonia.Media;
    using Avalonia.Styling;
    
    internal partial class ViewModelBindings
    {
        
        /// <summary>
        /// Getter delegate for the map item's IsYmap flag: the instance is cast to MapModItem and
        /// the bool comes back boxed. A non-MapModItem instance throws InvalidCastException, and a
        /// null instance passes the cast but throws NullReferenceException at the member access.
        /// </summary>
        private static object ReadMapIsYmap(object instance)
        {
            return ((GTA5ModInstaller.Models.MapModItem)(instance)).IsYmap;
        }
        
        /// <summary>
        /// Lazy factory: the first call builds the ClrPropertyInfo and stores it in
        /// CachedPropertyInfo169, and later calls return that stored object, so repeated lookups
        /// share one accessor instance.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo MapIsYmapProperty()
        {
            // A non-null field means an earlier call already built the info, so it is returned and
            // no second ClrPropertyInfo is allocated.
            if ((CachedPropertyInfo169 != null))
            {
                return CachedPropertyInfo169;
            }
            // Arguments are the property name from BindingMetadata.Messages, the getter, a null
            // setter and typeof(bool); because no setter is supplied, IsYmap is exposed for
            // reading only and a binding cannot push a value back into it.
            CachedPropertyInfo169 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnj(), new Func<object, object>(ReadMapIsYmap), default(Action<object, object>), typeof(bool));
            return CachedPropertyInfo169;
        }
        
        /// <summary>
        /// Same shape as the IsYmap reader but for IsMenyoo; both flags come off the same
        /// MapModItem, so a map row can bind each of them separately.
        /// </summary>
        private static object ReadMapIsMenyoo(object instance)
        {
            return ((GTA5ModInstaller.Models.MapModItem)(instance)).IsMenyoo;
        }
        
        /// <summary>
        /// Follows the same build-once pattern, using its own cache field CachedPropertyInfo170 so
        /// the two map flags never overwrite each other's info.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo MapIsMenyooProperty()
        {
            if ((CachedPropertyInfo170 != null))
            {
                return CachedPropertyInfo170;
            }
            // default(Action<object, object>) leaves the setter null, making IsMenyoo read-only to
            // bindings, and the declared type is bool to match the boxed value the reader returns.
            CachedPropertyInfo170 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnk(), new Func<object, object>(ReadMapIsMenyoo), default(Action<object, object>), typeof(bool));
            return CachedPropertyInfo170;
        }
        
        /// <summary>
        /// Returns FileCountDisplay from a MapModItem; the factory below declares it as string and
        /// passes no setter.
        /// </summary>
        private static object ReadMapFileCountDisplay(object instance)
        {
            return ((GTA5ModInstaller.Models.MapModItem)(instance)).FileCountDisplay;
        }
        
        /// <summary>
        /// Cached in CachedPropertyInfo171; as with every factory here, the check-then-assign means
        /// the first successful call decides the stored instance.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo MapFileCountDisplayProperty()
        {
            if ((CachedPropertyInfo171 != null))
            {
                return CachedPropertyInfo171;
            }
            // The name comes from lmx(), which the weapon and script FileCountDisplay factories
            // also call; the entries stay distinct because each has its own getter, cast to a
            // different item type, and its own cache field.
            CachedPropertyInfo171 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lmx(), new Func<object, object>(ReadMapFileCountDisplay), default(Action<object, object>), typeof(string));
            return CachedPropertyInfo171;
        }
        
        /// <summary>
        /// Reads the view model's command for installing a staged map; the factory types it as
        /// IAsyncRelayCommand, the asynchronous command interface from CommunityToolkit.Mvvm.
        /// </summary>
        private static object ReadInstallStagedMapCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).InstallStagedMapCommand;
        }
        
        /// <summary>
        /// Command properties in this file are exposed read-only: the view reads the command object
        /// from the view model and never assigns one, so no setter delegate is passed.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo InstallStagedMapCommandProperty()
        {
            if ((CachedPropertyInfo172 != null))
            {
                return CachedPropertyInfo172;
            }
            // Declared type IAsyncRelayCommand rather than the concrete command class, so the
            // binding sees the property through that interface.
            CachedPropertyInfo172 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnl(), new Func<object, object>(ReadInstallStagedMapCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return CachedPropertyInfo172;
        }
        
        /// <summary>
        /// Getter half of IsInstallingMap; together with WriteIsInstallingMap it makes this one of
        /// the writable view-model flags.
        /// </summary>
        private static object ReadIsInstallingMap(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsInstallingMap;
        }
        
        /// <summary>
        /// value is unboxed straight to bool. A null value throws NullReferenceException, and a boxed value
        /// of any other type throws InvalidCastException.
        /// </summary>
        private static void WriteIsInstallingMap(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsInstallingMap = ((bool)(value));
        }
        
        /// <summary>
        /// Cached in CachedPropertyInfo173 like the rest, but this factory is one of those that
        /// supply a setter.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo IsInstallingMapProperty()
        {
            if ((CachedPropertyInfo173 != null))
            {
                return CachedPropertyInfo173;
            }
            // Unlike the map item flags above, this entry receives WriteIsInstallingMap as its
            // setter, so ClrPropertyInfo can assign IsInstallingMap when a binding sends a value
            // back to the view model.
            CachedPropertyInfo173 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyg(), new Func<object, object>(ReadIsInstallingMap), new Action<object, object>(WriteIsInstallingMap), typeof(bool));
            return CachedPropertyInfo173;
        }
        
        /// <summary>
        /// BatchMapTotalFee is read as an int and boxed; a total of 150, for example, reaches the
        /// binding as a boxed 150.
        /// </summary>
        private static object ReadBatchMapTotalFee(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).BatchMapTotalFee;
        }
        
        /// <summary>
        /// Read-only entry for the map batch total, stored in CachedPropertyInfo174 after the first
        /// call.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo BatchMapTotalFeeProperty()
        {
            if ((CachedPropertyInfo174 != null))
            {
                return CachedPropertyInfo174;
            }
            // Declares typeof(int) to match the boxed value from ReadBatchMapTotalFee and passes a
            // null setter, so the total cannot be written through this binding.
            CachedPropertyInfo174 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnm(), new Func<object, object>(ReadBatchMapTotalFee), default(Action<object, object>), typeof(int));
            return CachedPropertyInfo174;
        }
        
        /// <summary>
        /// Reads CancelStagedMapCommand from the view model; its declared type is IRelayCommand,
        /// the synchronous counterpart of the install command's IAsyncRelayCommand.
        /// </summary>
        private static object ReadCancelStagedMapCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).CancelStagedMapCommand;
        }
        
        /// <summary>
        /// Build-once factory for the cancel command, cached in CachedPropertyInfo175.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo CancelStagedMapCommandProperty()
        {
            if ((CachedPropertyInfo175 != null))
            {
                return CachedPropertyInfo175;
            }
            CachedPropertyInfo175 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnn(), new Func<object, object>(ReadCancelStagedMapCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo175;
        }
        
        /// <summary>
        /// Reads the command behind the unified map file browser from the view model, exposed to
        /// bindings as IRelayCommand.
        /// </summary>
        private static object ReadBrowseUnifiedMapFilesCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).BrowseUnifiedMapFilesCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo BrowseUnifiedMapFilesCommandProperty()
        {
            if ((CachedPropertyInfo176 != null))
            {
                return CachedPropertyInfo176;
            }
            // Null setter again: the browse command is only read by the view, never replaced
            // through a binding.
            CachedPropertyInfo176 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lno(), new Func<object, object>(ReadBrowseUnifiedMapFilesCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo176;
        }
        
        /// <summary>
        /// Reads HasStagedWeapon from the view model and boxes the bool for the binding.
        /// </summary>
        private static object ReadHasStagedWeapon(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).HasStagedWeapon;
        }
        
        /// <summary>
        /// Writer for HasStagedWeapon with the same unboxing behaviour as WriteIsInstallingMap; the
        /// instance must also be an AddonManagerViewModel or the first cast throws
        /// InvalidCastException.
        /// </summary>
        private static void WriteHasStagedWeapon(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).HasStagedWeapon = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo HasStagedWeaponProperty()
        {
            if ((CachedPropertyInfo177 != null))
            {
                return CachedPropertyInfo177;
            }
            // Passes both reader and writer, so HasStagedWeapon can be read and assigned through
            // this info.
            CachedPropertyInfo177 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jym(), new Func<object, object>(ReadHasStagedWeapon), new Action<object, object>(WriteHasStagedWeapon), typeof(bool));
            return CachedPropertyInfo177;
        }
        
        /// <summary>
        /// Returns whatever reference StagedWeapon holds, null included, without copying the
        /// WeaponModItem it points to.
        /// </summary>
        private static object ReadStagedWeapon(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).StagedWeapon;
        }
        
        /// <summary>
        /// A reference cast, so a null value passes through and is stored as null, while an object
        /// of any other type throws InvalidCastException before the assignment.
        /// </summary>
        private static void WriteStagedWeapon(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).StagedWeapon = ((GTA5ModInstaller.Models.WeaponModItem)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo StagedWeaponProperty()
        {
            if ((CachedPropertyInfo178 != null))
            {
                return CachedPropertyInfo178;
            }
            // Declared type is WeaponModItem, and its getter and setter are ReadStagedWeapon and
            // WriteStagedWeapon, so the staged weapon object itself can be swapped through a
            // binding.
            CachedPropertyInfo178 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyk(), new Func<object, object>(ReadStagedWeapon), new Action<object, object>(WriteStagedWeapon), typeof(GTA5ModInstaller.Models.WeaponModItem));
            return CachedPropertyInfo178;
        }
        
        /// <summary>
        /// This reader targets a WeaponModItem, not the view model, so it only works once the
        /// binding path has already reached a weapon item.
        /// </summary>
        private static object ReadWeaponName(object instance)
        {
            return ((GTA5ModInstaller.Models.WeaponModItem)(instance)).Name;
        }
        
        /// <summary>
        /// Assigns the weapon's Name through a string reference cast; a null value is stored as
        /// null and a non-string value throws InvalidCastException.
        /// </summary>
        private static void WriteWeaponName(object instance, object value)
        {
            ((GTA5ModInstaller.Models.WeaponModItem)(instance)).Name = ((string)(value));
        }
        
        /// <summary>
        /// Writable weapon Name entry, cached in CachedPropertyInfo179.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo WeaponNameProperty()
        {
            if ((CachedPropertyInfo179 != null))
            {
                return CachedPropertyInfo179;
            }
            // Calls jue() for its name, as ScriptNameProperty does; the two are told apart by
            // their getters, which cast to WeaponModItem and ScriptModItem respectively.
            CachedPropertyInfo179 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jue(), new Func<object, object>(ReadWeaponName), new Action<object, object>(WriteWeaponName), typeof(string));
            return CachedPropertyInfo179;
        }
        
        /// <summary>
        /// Reads TypeDisplay from a WeaponModItem; exposed read-only with declared type string.
        /// </summary>
        private static object ReadWeaponTypeDisplay(object instance)
        {
            return ((GTA5ModInstaller.Models.WeaponModItem)(instance)).TypeDisplay;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo WeaponTypeDisplayProperty()
        {
            if ((CachedPropertyInfo180 != null))
            {
                return CachedPropertyInfo180;
            }
            // No setter is supplied, so the weapon's type text can be shown but not edited through
            // this binding.
            CachedPropertyInfo180 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jvu(), new Func<object, object>(ReadWeaponTypeDisplay), default(Action<object, object>), typeof(string));
            return CachedPropertyInfo180;
        }
        
        /// <summary>
        /// Reads the weapon's DestinationPath; here it is read-only, whereas the script item's
        /// DestinationPath further down gets a setter.
        /// </summary>
        private static object ReadWeaponDestinationPath(object instance)
        {
            return ((GTA5ModInstaller.Models.WeaponModItem)(instance)).DestinationPath;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo WeaponDestinationPathProperty()
        {
            if ((CachedPropertyInfo181 != null))
            {
                return CachedPropertyInfo181;
            }
            // lmk() also names the script DestinationPath entry, yet only that one is writable;
            // the cache fields CachedPropertyInfo181 and CachedPropertyInfo199 keep them separate.
            CachedPropertyInfo181 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lmk(), new Func<object, object>(ReadWeaponDestinationPath), default(Action<object, object>), typeof(string));
            return CachedPropertyInfo181;
        }
        
        /// <summary>
        /// Reads FileCountDisplay from a WeaponModItem, the second of the three item types that
        /// share the lmx() name.
        /// </summary>
        private static object ReadWeaponFileCountDisplay(object instance)
        {
            return ((GTA5ModInstaller.Models.WeaponModItem)(instance)).FileCountDisplay;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo WeaponFileCountDisplayProperty()
        {
            if ((CachedPropertyInfo182 != null))
            {
                return CachedPropertyInfo182;
            }
            // Read-only string entry cached in CachedPropertyInfo182, separate from the map
            // version in CachedPropertyInfo171.
            CachedPropertyInfo182 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lmx(), new Func<object, object>(ReadWeaponFileCountDisplay), default(Action<object, object>), typeof(string));
            return CachedPropertyInfo182;
        }
        
        /// <summary>
        /// Reads the weapon's FormattedSize, which is writable, unlike its TypeDisplay and
        /// DestinationPath.
        /// </summary>
        private static object ReadWeaponFormattedSize(object instance)
        {
            return ((GTA5ModInstaller.Models.WeaponModItem)(instance)).FormattedSize;
        }
        
        /// <summary>
        /// String reference cast before assignment: null is stored as null, a non-string throws
        /// InvalidCastException.
        /// </summary>
        private static void WriteWeaponFormattedSize(object instance, object value)
        {
            ((GTA5ModInstaller.Models.WeaponModItem)(instance)).FormattedSize = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo WeaponFormattedSizeProperty()
        {
            if ((CachedPropertyInfo183 != null))
            {
                return CachedPropertyInfo183;
            }
            // jvo() is shared with ScriptFormattedSizeProperty; both entries take a setter and
            // declare typeof(string).
            CachedPropertyInfo183 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jvo(), new Func<object, object>(ReadWeaponFormattedSize), new Action<object, object>(WriteWeaponFormattedSize), typeof(string));
            return CachedPropertyInfo183;
        }
        
        /// <summary>
        /// Reads the view model's IsMultipleStagedWeapons flag and boxes it.
        /// </summary>
        private static object ReadIsMultipleStagedWeapons(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsMultipleStagedWeapons;
        }
        
        /// <summary>
        /// Unboxes to bool before assigning IsMultipleStagedWeapons, with the same null and
        /// wrong-type failures as the other bool writers.
        /// </summary>
        private static void WriteIsMultipleStagedWeapons(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsMultipleStagedWeapons = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo IsMultipleStagedWeaponsProperty()
        {
            if ((CachedPropertyInfo184 != null))
            {
                return CachedPropertyInfo184;
            }
            // Writable bool entry cached in CachedPropertyInfo184.
            CachedPropertyInfo184 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyn(), new Func<object, object>(ReadIsMultipleStagedWeapons), new Action<object, object>(WriteIsMultipleStagedWeapons), typeof(bool));
            return CachedPropertyInfo184;
        }
        
        /// <summary>
        /// Reads the command that opens the weapon batch dialog, exposed as IRelayCommand with no
        /// setter.
        /// </summary>
        private static object ReadOpenBatchWeaponModalCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).OpenBatchWeaponModalCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo OpenBatchWeaponModalCommandProperty()
        {
            if ((CachedPropertyInfo185 != null))
            {
                return CachedPropertyInfo185;
            }
            CachedPropertyInfo185 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnp(), new Func<object, object>(ReadOpenBatchWeaponModalCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo185;
        }
        
        /// <summary>
        /// Returns the StagedWeapons collection reference itself, so items added to it later are
        /// visible through the same object.
        /// </summary>
        private static object ReadStagedWeapons(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).StagedWeapons;
        }
        
        /// <summary>
        /// Casts value to ObservableCollection&lt;WeaponModItem&gt; and replaces the whole
        /// collection reference; a plain List&lt;WeaponModItem&gt; or null-typed mismatch of
        /// another class throws InvalidCastException, while null is stored as null.
        /// </summary>
        private static void WriteStagedWeapons(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).StagedWeapons = ((System.Collections.ObjectModel.ObservableCollection<GTA5ModInstaller.Models.WeaponModItem>)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo StagedWeaponsProperty()
        {
            if ((CachedPropertyInfo186 != null))
            {
                return CachedPropertyInfo186;
            }
            // Declared type is ObservableCollection<WeaponModItem>, which implements
            // INotifyCollectionChanged, unlike the List<T> used by DetailedFiles below.
            CachedPropertyInfo186 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyl(), new Func<object, object>(ReadStagedWeapons), new Action<object, object>(WriteStagedWeapons), typeof(System.Collections.ObjectModel.ObservableCollection<GTA5ModInstaller.Models.WeaponModItem>));
            return CachedPropertyInfo186;
        }
        
        /// <summary>
        /// Casts the instance to Collection&lt;WeaponModItem&gt;, the base class of
        /// ObservableCollection&lt;WeaponModItem&gt;, so it accepts the StagedWeapons collection as
        /// well as any other Collection of weapon items; a collection holding three items yields a
        /// boxed 3.
        /// </summary>
        private static object ReadStagedWeaponCount(object instance)
        {
            return ((System.Collections.ObjectModel.Collection<GTA5ModInstaller.Models.WeaponModItem>)(instance)).Count;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo StagedWeaponCountProperty()
        {
            if ((CachedPropertyInfo187 != null))
            {
                return CachedPropertyInfo187;
            }
            // Passes no setter and declares typeof(int); Collection<T>.Count has no setter anyway,
            // so there would be nothing to write to.
            CachedPropertyInfo187 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lmz(), new Func<object, object>(ReadStagedWeaponCount), default(Action<object, object>), typeof(int));
            return CachedPropertyInfo187;
        }
        
        /// <summary>
        /// Reads the asynchronous command that installs the staged weapon.
        /// </summary>
        private static object ReadInstallStagedWeaponCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).InstallStagedWeaponCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo InstallStagedWeaponCommandProperty()
        {
            if ((CachedPropertyInfo188 != null))
            {
                return CachedPropertyInfo188;
            }
            // Declared as IAsyncRelayCommand with no setter, matching the map and script install
            // commands.
            CachedPropertyInfo188 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnq(), new Func<object, object>(ReadInstallStagedWeaponCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return CachedPropertyInfo188;
        }
        
        /// <summary>
        /// Reads IsInstallingWeapon, the weapon counterpart of IsInstallingMap.
        /// </summary>
        private static object ReadIsInstallingWeapon(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsInstallingWeapon;
        }
        
        /// <summary>
        /// Unboxes to bool and assigns IsInstallingWeapon on the cast view model; a null value
        /// throws NullReferenceException during unboxing.
        /// </summary>
        private static void WriteIsInstallingWeapon(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsInstallingWeapon = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo IsInstallingWeaponProperty()
        {
            if ((CachedPropertyInfo189 != null))
            {
                return CachedPropertyInfo189;
            }
            // Gets a setter, like IsInstallingMap, so the flag can be assigned through this info.
            CachedPropertyInfo189 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyj(), new Func<object, object>(ReadIsInstallingWeapon), new Action<object, object>(WriteIsInstallingWeapon), typeof(bool));
            return CachedPropertyInfo189;
        }
        
        /// <summary>
        /// Reads the weapon batch total as an int; boxed so it fits the Func&lt;object, object&gt;
        /// getter signature.
        /// </summary>
        private static object ReadBatchWeaponTotalFee(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).BatchWeaponTotalFee;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo BatchWeaponTotalFeeProperty()
        {
            if ((CachedPropertyInfo190 != null))
            {
                return CachedPropertyInfo190;
            }
            // Read-only int entry cached in CachedPropertyInfo190.
            CachedPropertyInfo190 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnr(), new Func<object, object>(ReadBatchWeaponTotalFee), default(Action<object, object>), typeof(int));
            return CachedPropertyInfo190;
        }
        
        /// <summary>
        /// Reads the command that cancels the staged weapon, typed IRelayCommand.
        /// </summary>
        private static object ReadCancelStagedWeaponCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).CancelStagedWeaponCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo CancelStagedWeaponCommandProperty()
        {
            if ((CachedPropertyInfo191 != null))
            {
                return CachedPropertyInfo191;
            }
            CachedPropertyInfo191 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lns(), new Func<object, object>(ReadCancelStagedWeaponCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo191;
        }
        
        /// <summary>
        /// Reads the weapon file browser command from the view model.
        /// </summary>
        private static object ReadBrowseWeaponFilesCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).BrowseWeaponFilesCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo BrowseWeaponFilesCommandProperty()
        {
            if ((CachedPropertyInfo192 != null))
            {
                return CachedPropertyInfo192;
            }
            CachedPropertyInfo192 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnt(), new Func<object, object>(ReadBrowseWeaponFilesCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo192;
        }
        
        /// <summary>
        /// Returns the view model's WeaponPreview, a ModelPreview object from the Avalonia preview
        /// view models.
        /// </summary>
        private static object ReadWeaponPreview(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).WeaponPreview;
        }
        
        /// <summary>
        /// Casts value to ModelPreview and assigns it, so a binding can replace the preview object;
        /// null is stored as null.
        /// </summary>
        private static void WriteWeaponPreview(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).WeaponPreview = ((GTA5ModInstaller.Avalonia.Preview.ViewModels.ModelPreview)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo WeaponPreviewProperty()
        {
            if ((CachedPropertyInfo193 != null))
            {
                return CachedPropertyInfo193;
            }
            // Declared type ModelPreview with both getter and setter supplied.
            CachedPropertyInfo193 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jud(), new Func<object, object>(ReadWeaponPreview), new Action<object, object>(WriteWeaponPreview), typeof(GTA5ModInstaller.Avalonia.Preview.ViewModels.ModelPreview));
            return CachedPropertyInfo193;
        }
        
        /// <summary>
        /// Reads HasStagedScript, the script counterpart of HasStagedWeapon.
        /// </summary>
        private static object ReadHasStagedScript(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).HasStagedScript;
        }
        
        /// <summary>
        /// Unboxing cast to bool before assignment; the value must be a boxed bool.
        /// </summary>
        private static void WriteHasStagedScript(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).HasStagedScript = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo HasStagedScriptProperty()
        {
            if ((CachedPropertyInfo194 != null))
            {
                return CachedPropertyInfo194;
            }
            // Writable bool entry cached in CachedPropertyInfo194.
            CachedPropertyInfo194 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jzf(), new Func<object, object>(ReadHasStagedScript), new Action<object, object>(WriteHasStagedScript), typeof(bool));
            return CachedPropertyInfo194;
        }
        
        /// <summary>
        /// Returns the StagedScript reference as is, null included.
        /// </summary>
        private static object ReadStagedScript(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).StagedScript;
        }
        
        /// <summary>
        /// Reference cast to ScriptModItem; null passes through and any other type throws
        /// InvalidCastException.
        /// </summary>
        private static void WriteStagedScript(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).StagedScript = ((GTA5ModInstaller.Models.ScriptModItem)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo StagedScriptProperty()
        {
            if ((CachedPropertyInfo195 != null))
            {
                return CachedPropertyInfo195;
            }
            // Declared type ScriptModItem, writable through WriteStagedScript.
            CachedPropertyInfo195 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jze(), new Func<object, object>(ReadStagedScript), new Action<object, object>(WriteStagedScript), typeof(GTA5ModInstaller.Models.ScriptModItem));
            return CachedPropertyInfo195;
        }
        
        /// <summary>
        /// Reads Name from a ScriptModItem; the binding path must already be on a script item for
        /// the cast to succeed.
        /// </summary>
        private static object ReadScriptName(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptModItem)(instance)).Name;
        }
        
        /// <summary>
        /// Assigns the script's Name after a string reference cast.
        /// </summary>
        private static void WriteScriptName(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptModItem)(instance)).Name = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptNameProperty()
        {
            if ((CachedPropertyInfo196 != null))
            {
                return CachedPropertyInfo196;
            }
            // Shares jue() with the weapon Name entry but stores its own info in
            // CachedPropertyInfo196.
            CachedPropertyInfo196 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jue(), new Func<object, object>(ReadScriptName), new Action<object, object>(WriteScriptName), typeof(string));
            return CachedPropertyInfo196;
        }
        
        /// <summary>
        /// Reads CategoryBadge from a ScriptModItem, exposed as a writable string.
        /// </summary>
        private static object ReadScriptCategoryBadge(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptModItem)(instance)).CategoryBadge;
        }
        
        /// <summary>
        /// String reference cast, so a null value clears CategoryBadge to null rather than
        /// throwing.
        /// </summary>
        private static void WriteScriptCategoryBadge(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptModItem)(instance)).CategoryBadge = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptCategoryBadgeProperty()
        {
            if ((CachedPropertyInfo197 != null))
            {
                return CachedPropertyInfo197;
            }
            // Writable string entry named through lnu(), cached in CachedPropertyInfo197.
            CachedPropertyInfo197 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnu(), new Func<object, object>(ReadScriptCategoryBadge), new Action<object, object>(WriteScriptCategoryBadge), typeof(string));
            return CachedPropertyInfo197;
        }
        
        /// <summary>
        /// Reads the script's FormattedSize; writable, like the weapon's.
        /// </summary>
        private static object ReadScriptFormattedSize(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptModItem)(instance)).FormattedSize;
        }
        
        /// <summary>
        /// Assigns FormattedSize on the cast ScriptModItem after a string cast.
        /// </summary>
        private static void WriteScriptFormattedSize(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptModItem)(instance)).FormattedSize = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptFormattedSizeProperty()
        {
            if ((CachedPropertyInfo198 != null))
            {
                return CachedPropertyInfo198;
            }
            CachedPropertyInfo198 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jvo(), new Func<object, object>(ReadScriptFormattedSize), new Action<object, object>(WriteScriptFormattedSize), typeof(string));
            return CachedPropertyInfo198;
        }
        
        /// <summary>
        /// Reads the script's DestinationPath, which, unlike the weapon's, is writable.
        /// </summary>
        private static object ReadScriptDestinationPath(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptModItem)(instance)).DestinationPath;
        }
        
        /// <summary>
        /// Assigns DestinationPath after a string reference cast; a non-string value throws
        /// InvalidCastException.
        /// </summary>
        private static void WriteScriptDestinationPath(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptModItem)(instance)).DestinationPath = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptDestinationPathProperty()
        {
            if ((CachedPropertyInfo199 != null))
            {
                return CachedPropertyInfo199;
            }
            // Supplies WriteScriptDestinationPath as the setter, the one difference from the
            // weapon DestinationPath entry that shares the lmk() name.
            CachedPropertyInfo199 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lmk(), new Func<object, object>(ReadScriptDestinationPath), new Action<object, object>(WriteScriptDestinationPath), typeof(string));
            return CachedPropertyInfo199;
        }
        
        /// <summary>
        /// Reads FileCountDisplay from a ScriptModItem, the third item type under the lmx() name.
        /// </summary>
        private static object ReadScriptFileCountDisplay(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptModItem)(instance)).FileCountDisplay;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptFileCountDisplayProperty()
        {
            if ((CachedPropertyInfo200 != null))
            {
                return CachedPropertyInfo200;
            }
            // Read-only string entry cached in CachedPropertyInfo200.
            CachedPropertyInfo200 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lmx(), new Func<object, object>(ReadScriptFileCountDisplay), default(Action<object, object>), typeof(string));
            return CachedPropertyInfo200;
        }
        
        /// <summary>
        /// Returns the DetailedFiles list reference; List&lt;T&gt; does not implement
        /// INotifyCollectionChanged, unlike the ObservableCollection used for StagedWeapons.
        /// </summary>
        private static object ReadScriptDetailedFiles(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptModItem)(instance)).DetailedFiles;
        }
        
        /// <summary>
        /// Casts value to List&lt;ScriptFileDetail&gt;; since ObservableCollection&lt;T&gt; does
        /// not derive from List&lt;T&gt;, passing one throws InvalidCastException, while null is
        /// stored as null.
        /// </summary>
        private static void WriteScriptDetailedFiles(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptModItem)(instance)).DetailedFiles = ((System.Collections.Generic.List<GTA5ModInstaller.Models.ScriptFileDetail>)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptDetailedFilesProperty()
        {
            if ((CachedPropertyInfo201 != null))
            {
                return CachedPropertyInfo201;
            }
            // Declared type List<ScriptFileDetail>, writable through WriteScriptDetailedFiles.
            CachedPropertyInfo201 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnv(), new Func<object, object>(ReadScriptDetailedFiles), new Action<object, object>(WriteScriptDetailedFiles), typeof(System.Collections.Generic.List<GTA5ModInstaller.Models.ScriptFileDetail>));
            return CachedPropertyInfo201;
        }
        
        /// <summary>
        /// Reads FileName from a ScriptFileDetail, the element type of DetailedFiles, so this
        /// applies to entries inside that list.
        /// </summary>
        private static object ReadScriptFileName(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptFileDetail)(instance)).FileName;
        }
        
        /// <summary>
        /// Assigns FileName on the cast ScriptFileDetail after a string cast.
        /// </summary>
        private static void WriteScriptFileName(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptFileDetail)(instance)).FileName = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptFileNameProperty()
        {
            if ((CachedPropertyInfo202 != null))
            {
                return CachedPropertyInfo202;
            }
            CachedPropertyInfo202 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnw(), new Func<object, object>(ReadScriptFileName), new Action<object, object>(WriteScriptFileName), typeof(string));
            return CachedPropertyInfo202;
        }
        
        /// <summary>
        /// Reads DestinationFolder from a ScriptFileDetail.
        /// </summary>
        private static object ReadScriptFileDestinationFolder(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptFileDetail)(instance)).DestinationFolder;
        }
        
        /// <summary>
        /// String reference cast before assignment; null is accepted and stored.
        /// </summary>
        private static void WriteScriptFileDestinationFolder(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptFileDetail)(instance)).DestinationFolder = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptFileDestinationFolderProperty()
        {
            if ((CachedPropertyInfo203 != null))
            {
                return CachedPropertyInfo203;
            }
            CachedPropertyInfo203 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnx(), new Func<object, object>(ReadScriptFileDestinationFolder), new Action<object, object>(WriteScriptFileDestinationFolder), typeof(string));
            return CachedPropertyInfo203;
        }
        
        /// <summary>
        /// Reads SizeDisplay from a ScriptFileDetail.
        /// </summary>
        private static object ReadScriptFileSizeDisplay(object instance)
        {
            return ((GTA5ModInstaller.Models.ScriptFileDetail)(instance)).SizeDisplay;
        }
        
        /// <summary>
        /// Assigns SizeDisplay after a string cast; a non-string value throws InvalidCastException.
        /// </summary>
        private static void WriteScriptFileSizeDisplay(object instance, object value)
        {
            ((GTA5ModInstaller.Models.ScriptFileDetail)(instance)).SizeDisplay = ((string)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ScriptFileSizeDisplayProperty()
        {
            if ((CachedPropertyInfo204 != null))
            {
                return CachedPropertyInfo204;
            }
            CachedPropertyInfo204 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lny(), new Func<object, object>(ReadScriptFileSizeDisplay), new Action<object, object>(WriteScriptFileSizeDisplay), typeof(string));
            return CachedPropertyInfo204;
        }
        
        /// <summary>
        /// Reads the asynchronous command that installs the staged script.
        /// </summary>
        private static object ReadInstallStagedScriptCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).InstallStagedScriptCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo InstallStagedScriptCommandProperty()
        {
            if ((CachedPropertyInfo205 != null))
            {
                return CachedPropertyInfo205;
            }
            // Declared as IAsyncRelayCommand with no setter, the third install command with that
            // shape.
            CachedPropertyInfo205 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lnz(), new Func<object, object>(ReadInstallStagedScriptCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return CachedPropertyInfo205;
        }
        
        /// <summary>
        /// Reads the cancel command for the staged script, typed IRelayCommand.
        /// </summary>
        private static object ReadCancelStagedScriptCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).CancelStagedScriptCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo CancelStagedScriptCommandProperty()
        {
            if ((CachedPropertyInfo206 != null))
            {
                return CachedPropertyInfo206;
            }
            CachedPropertyInfo206 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loa(), new Func<object, object>(ReadCancelStagedScriptCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo206;
        }
        
        /// <summary>
        /// Reads the script file browser command from the view model.
        /// </summary>
        private static object ReadBrowseScriptFilesCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).BrowseScriptFilesCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo BrowseScriptFilesCommandProperty()
        {
            if ((CachedPropertyInfo207 != null))
            {
                return CachedPropertyInfo207;
            }
            CachedPropertyInfo207 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lob(), new Func<object, object>(ReadBrowseScriptFilesCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo207;
        }
        
        /// <summary>
        /// Reads IsBatchVehicleModalOpen, the open state of the vehicle batch dialog.
        /// </summary>
        private static object ReadIsBatchVehicleModalOpen(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchVehicleModalOpen;
        }
        
        /// <summary>
        /// Unboxes to bool and assigns it, so a binding can open or close the dialog by writing the
        /// flag.
        /// </summary>
        private static void WriteIsBatchVehicleModalOpen(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchVehicleModalOpen = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo IsBatchVehicleModalOpenProperty()
        {
            if ((CachedPropertyInfo208 != null))
            {
                return CachedPropertyInfo208;
            }
            // Writable bool entry cached in CachedPropertyInfo208.
            CachedPropertyInfo208 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyr(), new Func<object, object>(ReadIsBatchVehicleModalOpen), new Action<object, object>(WriteIsBatchVehicleModalOpen), typeof(bool));
            return CachedPropertyInfo208;
        }
        
        /// <summary>
        /// Reads the command that closes the vehicle batch dialog.
        /// </summary>
        private static object ReadCloseBatchVehicleModalCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).CloseBatchVehicleModalCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo CloseBatchVehicleModalCommandProperty()
        {
            if ((CachedPropertyInfo209 != null))
            {
                return CachedPropertyInfo209;
            }
            CachedPropertyInfo209 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loc(), new Func<object, object>(ReadCloseBatchVehicleModalCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo209;
        }
        
        /// <summary>
        /// Reads IsSelected from a VehicleModItem, so each vehicle item carries its own selection
        /// state.
        /// </summary>
        private static object ReadVehicleIsSelected(object instance)
        {
            return ((GTA5ModInstaller.Models.VehicleModItem)(instance)).IsSelected;
        }
        
        /// <summary>
        /// Unboxes to bool and assigns IsSelected on the cast vehicle item, letting a per-item
        /// binding write the selection back.
        /// </summary>
        private static void WriteVehicleIsSelected(object instance, object value)
        {
            ((GTA5ModInstaller.Models.VehicleModItem)(instance)).IsSelected = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo VehicleIsSelectedProperty()
        {
            if ((CachedPropertyInfo210 != null))
            {
                return CachedPropertyInfo210;
            }
            // juj() also names the map IsSelected entry; this one casts to VehicleModItem and is
            // cached in CachedPropertyInfo210.
            CachedPropertyInfo210 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.juj(), new Func<object, object>(ReadVehicleIsSelected), new Action<object, object>(WriteVehicleIsSelected), typeof(bool));
            return CachedPropertyInfo210;
        }
        
        /// <summary>
        /// Reads ModeDisplay from a VehicleModItem; exposed read-only as a string.
        /// </summary>
        private static object ReadVehicleModeDisplay(object instance)
        {
            return ((GTA5ModInstaller.Models.VehicleModItem)(instance)).ModeDisplay;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo VehicleModeDisplayProperty()
        {
            if ((CachedPropertyInfo211 != null))
            {
                return CachedPropertyInfo211;
            }
            CachedPropertyInfo211 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lod(), new Func<object, object>(ReadVehicleModeDisplay), default(Action<object, object>), typeof(string));
            return CachedPropertyInfo211;
        }
        
        /// <summary>
        /// Reads the command that removes one staged vehicle item.
        /// </summary>
        private static object ReadRemoveStagedVehicleItemCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).RemoveStagedVehicleItemCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo RemoveStagedVehicleItemCommandProperty()
        {
            if ((CachedPropertyInfo212 != null))
            {
                return CachedPropertyInfo212;
            }
            // Declared as IRelayCommand<VehicleModItem>, so the command takes the vehicle item to
            // remove as its parameter.
            CachedPropertyInfo212 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loe(), new Func<object, object>(ReadRemoveStagedVehicleItemCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand<GTA5ModInstaller.Models.VehicleModItem>));
            return CachedPropertyInfo212;
        }
        
        /// <summary>
        /// Reads the asynchronous command that installs the selected vehicles.
        /// </summary>
        private static object ReadInstallSelectedVehiclesCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).InstallSelectedVehiclesCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo InstallSelectedVehiclesCommandProperty()
        {
            if ((CachedPropertyInfo213 != null))
            {
                return CachedPropertyInfo213;
            }
            CachedPropertyInfo213 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lof(), new Func<object, object>(ReadInstallSelectedVehiclesCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return CachedPropertyInfo213;
        }
        
        /// <summary>
        /// Reads the vehicle batch total as an int and boxes it.
        /// </summary>
        private static object ReadBatchVehiclesTotalFee(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).BatchVehiclesTotalFee;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo BatchVehiclesTotalFeeProperty()
        {
            if ((CachedPropertyInfo214 != null))
            {
                return CachedPropertyInfo214;
            }
            // Read-only int entry cached in CachedPropertyInfo214.
            CachedPropertyInfo214 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loh(), new Func<object, object>(ReadBatchVehiclesTotalFee), default(Action<object, object>), typeof(int));
            return CachedPropertyInfo214;
        }
        
        /// <summary>
        /// Reads IsBatchPedModalOpen, the open state of the ped batch dialog.
        /// </summary>
        private static object ReadIsBatchPedModalOpen(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchPedModalOpen;
        }
        
        /// <summary>
        /// Unboxes to bool and assigns IsBatchPedModalOpen on the cast view model.
        /// </summary>
        private static void WriteIsBatchPedModalOpen(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchPedModalOpen = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo IsBatchPedModalOpenProperty()
        {
            if ((CachedPropertyInfo215 != null))
            {
                return CachedPropertyInfo215;
            }
            CachedPropertyInfo215 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jxl(), new Func<object, object>(ReadIsBatchPedModalOpen), new Action<object, object>(WriteIsBatchPedModalOpen), typeof(bool));
            return CachedPropertyInfo215;
        }
        
        /// <summary>
        /// Reads the command that closes the ped batch dialog.
        /// </summary>
        private static object ReadCloseBatchPedModalCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).CloseBatchPedModalCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo CloseBatchPedModalCommandProperty()
        {
            if ((CachedPropertyInfo216 != null))
            {
                return CachedPropertyInfo216;
            }
            CachedPropertyInfo216 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loi(), new Func<object, object>(ReadCloseBatchPedModalCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo216;
        }
        
        /// <summary>
        /// Reads ToggleGenderCommand from a PedModItem, not the view model, so each ped item
        /// exposes its own command instance.
        /// </summary>
        private static object ReadToggleGenderCommand(object instance)
        {
            return ((GTA5ModInstaller.Models.PedModItem)(instance)).ToggleGenderCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo ToggleGenderCommandProperty()
        {
            if ((CachedPropertyInfo217 != null))
            {
                return CachedPropertyInfo217;
            }
            CachedPropertyInfo217 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loj(), new Func<object, object>(ReadToggleGenderCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo217;
        }
        
        /// <summary>
        /// Reads the view-model command that selects a ped for review.
        /// </summary>
        private static object ReadSelectPedForReviewCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).SelectPedForReviewCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo SelectPedForReviewCommandProperty()
        {
            if ((CachedPropertyInfo218 != null))
            {
                return CachedPropertyInfo218;
            }
            // Declared as IRelayCommand<PedModItem>, so the ped item is passed as the command
            // parameter.
            CachedPropertyInfo218 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lok(), new Func<object, object>(ReadSelectPedForReviewCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand<GTA5ModInstaller.Models.PedModItem>));
            return CachedPropertyInfo218;
        }
        
        /// <summary>
        /// Reads the command that removes one staged ped item.
        /// </summary>
        private static object ReadRemoveStagedPedItemCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).RemoveStagedPedItemCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo RemoveStagedPedItemCommandProperty()
        {
            if ((CachedPropertyInfo219 != null))
            {
                return CachedPropertyInfo219;
            }
            // Typed IRelayCommand<PedModItem>, the same parameter type as the review command
            // above.
            CachedPropertyInfo219 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lol(), new Func<object, object>(ReadRemoveStagedPedItemCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand<GTA5ModInstaller.Models.PedModItem>));
            return CachedPropertyInfo219;
        }
        
        /// <summary>
        /// Reads IsBatchMapModalOpen, the open state of the map batch dialog.
        /// </summary>
        private static object ReadIsBatchMapModalOpen(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchMapModalOpen;
        }
        
        /// <summary>
        /// Unboxes to bool and assigns IsBatchMapModalOpen on the cast view model.
        /// </summary>
        private static void WriteIsBatchMapModalOpen(object instance, object value)
        {
            ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchMapModalOpen = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo IsBatchMapModalOpenProperty()
        {
            if ((CachedPropertyInfo220 != null))
            {
                return CachedPropertyInfo220;
            }
            CachedPropertyInfo220 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.jyh(), new Func<object, object>(ReadIsBatchMapModalOpen), new Action<object, object>(WriteIsBatchMapModalOpen), typeof(bool));
            return CachedPropertyInfo220;
        }
        
        /// <summary>
        /// Reads the command that closes the map batch dialog.
        /// </summary>
        private static object ReadCloseBatchMapModalCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).CloseBatchMapModalCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo CloseBatchMapModalCommandProperty()
        {
            if ((CachedPropertyInfo221 != null))
            {
                return CachedPropertyInfo221;
            }
            CachedPropertyInfo221 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lom(), new Func<object, object>(ReadCloseBatchMapModalCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand));
            return CachedPropertyInfo221;
        }
        
        /// <summary>
        /// Reads IsSelected from a MapModItem; the vehicle item has an IsSelected read the same
        /// way.
        /// </summary>
        private static object ReadMapIsSelected(object instance)
        {
            return ((GTA5ModInstaller.Models.MapModItem)(instance)).IsSelected;
        }
        
        /// <summary>
        /// Unboxes to bool and assigns IsSelected on the cast map item.
        /// </summary>
        private static void WriteMapIsSelected(object instance, object value)
        {
            ((GTA5ModInstaller.Models.MapModItem)(instance)).IsSelected = ((bool)(value));
        }
        
        public static Avalonia.Data.Core.IPropertyInfo MapIsSelectedProperty()
        {
            if ((CachedPropertyInfo222 != null))
            {
                return CachedPropertyInfo222;
            }
            // Shares the juj() name with the vehicle IsSelected entry, separated by getter type
            // and by cache field CachedPropertyInfo222.
            CachedPropertyInfo222 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.juj(), new Func<object, object>(ReadMapIsSelected), new Action<object, object>(WriteMapIsSelected), typeof(bool));
            return CachedPropertyInfo222;
        }
        
        /// <summary>
        /// Reads the command that removes one staged map item.
        /// </summary>
        private static object ReadRemoveStagedMapItemCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).RemoveStagedMapItemCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo RemoveStagedMapItemCommandProperty()
        {
            if ((CachedPropertyInfo223 != null))
            {
                return CachedPropertyInfo223;
            }
            // Declared as IRelayCommand<MapModItem>, so the map item to remove is the command
            // parameter.
            CachedPropertyInfo223 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.lon(), new Func<object, object>(ReadRemoveStagedMapItemCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IRelayCommand<GTA5ModInstaller.Models.MapModItem>));
            return CachedPropertyInfo223;
        }
        
        /// <summary>
        /// Reads the asynchronous command that installs the selected maps.
        /// </summary>
        private static object ReadInstallSelectedMapsCommand(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).InstallSelectedMapsCommand;
        }
        
        public static Avalonia.Data.Core.IPropertyInfo InstallSelectedMapsCommandProperty()
        {
            if ((CachedPropertyInfo224 != null))
            {
                return CachedPropertyInfo224;
            }
            // Declared as IAsyncRelayCommand with no setter, like the vehicle install-selected
            // command.
            CachedPropertyInfo224 = new Avalonia.Data.Core.ClrPropertyInfo(BindingMetadata.Messages.loo(), new Func<object, object>(ReadInstallSelectedMapsCommand), default(Action<object, object>), typeof(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return CachedPropertyInfo224;
        }
        
        /// <summary>
        /// Reads IsBatchWeaponModalOpen, the weapon batch dialog's open flag, cast and boxed like
        /// the other view-model flags; an instance that is not an AddonManagerViewModel throws
        /// InvalidCastException.
        /// </summary>
        private static object ReadIsBatchWeaponModalOpen(object instance)
        {
            return ((GTA5ModInstaller.ViewModels.AddonManagerViewModel)(instance)).IsBatchWeaponModalOpen;
        }
    }
}
