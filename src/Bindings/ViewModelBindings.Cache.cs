/*
 * Holds the per-binding storage slots and two value getters used by compiled bindings against the
 * view models. Every slot is a static, nullable IPropertyInfo, so it is shared by the whole
 * process and reads as null until something assigns it. Each getter takes the bound object as a
 * plain object, casts it to the expected view model and returns one property, so both fit a
 * delegate shaped object-to-object. Nothing in these lines links a particular slot to a particular
 * getter.
 */
using Avalonia.Data.Core;
using GTA5ModInstaller.ViewModels;

namespace Bindings
{
    /// <summary>
    /// The cache fields of the compiled-binding accessors and the two getters they name; the accessors
    /// build each property info once and keep it here.
    /// </summary>
    internal partial class ViewModelBindings
    {
        /// <summary>
        /// Static and nullable: there is one value per slot for the whole process, shared by every
        /// binding that uses it, and it stays null until assigned. Any reader must handle the null
        /// case. A slot that has been set keeps its value until something writes it again.
        /// </summary>
        internal static IPropertyInfo? CachedPropertyInfo169;
        internal static IPropertyInfo? CachedPropertyInfo170;
        internal static IPropertyInfo? CachedPropertyInfo171;
        internal static IPropertyInfo? CachedPropertyInfo172;
        internal static IPropertyInfo? CachedPropertyInfo173;
        internal static IPropertyInfo? CachedPropertyInfo174;
        internal static IPropertyInfo? CachedPropertyInfo175;
        internal static IPropertyInfo? CachedPropertyInfo176;
        internal static IPropertyInfo? CachedPropertyInfo177;
        internal static IPropertyInfo? CachedPropertyInfo178;
        internal static IPropertyInfo? CachedPropertyInfo179;
        internal static IPropertyInfo? CachedPropertyInfo180;
        internal static IPropertyInfo? CachedPropertyInfo181;
        internal static IPropertyInfo? CachedPropertyInfo182;
        internal static IPropertyInfo? CachedPropertyInfo183;
        internal static IPropertyInfo? CachedPropertyInfo184;
        internal static IPropertyInfo? CachedPropertyInfo185;
        internal static IPropertyInfo? CachedPropertyInfo186;
        internal static IPropertyInfo? CachedPropertyInfo187;
        internal static IPropertyInfo? CachedPropertyInfo188;
        internal static IPropertyInfo? CachedPropertyInfo189;
        internal static IPropertyInfo? CachedPropertyInfo190;
        internal static IPropertyInfo? CachedPropertyInfo191;
        internal static IPropertyInfo? CachedPropertyInfo192;
        internal static IPropertyInfo? CachedPropertyInfo193;
        internal static IPropertyInfo? CachedPropertyInfo194;
        internal static IPropertyInfo? CachedPropertyInfo195;
        internal static IPropertyInfo? CachedPropertyInfo196;
        internal static IPropertyInfo? CachedPropertyInfo197;
        internal static IPropertyInfo? CachedPropertyInfo198;
        internal static IPropertyInfo? CachedPropertyInfo199;
        internal static IPropertyInfo? CachedPropertyInfo200;
        internal static IPropertyInfo? CachedPropertyInfo201;
        internal static IPropertyInfo? CachedPropertyInfo202;
        internal static IPropertyInfo? CachedPropertyInfo203;
        internal static IPropertyInfo? CachedPropertyInfo204;
        internal static IPropertyInfo? CachedPropertyInfo205;
        internal static IPropertyInfo? CachedPropertyInfo206;
        internal static IPropertyInfo? CachedPropertyInfo207;
        internal static IPropertyInfo? CachedPropertyInfo208;
        internal static IPropertyInfo? CachedPropertyInfo209;
        internal static IPropertyInfo? CachedPropertyInfo210;
        internal static IPropertyInfo? CachedPropertyInfo211;
        internal static IPropertyInfo? CachedPropertyInfo212;
        internal static IPropertyInfo? CachedPropertyInfo213;
        internal static IPropertyInfo? CachedPropertyInfo214;
        internal static IPropertyInfo? CachedPropertyInfo215;
        internal static IPropertyInfo? CachedPropertyInfo216;
        internal static IPropertyInfo? CachedPropertyInfo217;
        internal static IPropertyInfo? CachedPropertyInfo218;
        internal static IPropertyInfo? CachedPropertyInfo219;
        internal static IPropertyInfo? CachedPropertyInfo220;
        internal static IPropertyInfo? CachedPropertyInfo221;
        internal static IPropertyInfo? CachedPropertyInfo222;
        internal static IPropertyInfo? CachedPropertyInfo223;
        internal static IPropertyInfo? CachedPropertyInfo224;
        /// <summary>
        /// The numbering jumps from 224 to 281 here. The numbers are only part of the names, so a
        /// field is matched by its exact name, not by its order or position in this list.
        /// </summary>
        internal static IPropertyInfo? CachedPropertyInfo281;
        internal static IPropertyInfo? CachedPropertyInfo282;
        internal static IPropertyInfo? CachedPropertyInfo283;
        internal static IPropertyInfo? CachedPropertyInfo284;
        internal static IPropertyInfo? CachedPropertyInfo285;
        internal static IPropertyInfo? CachedPropertyInfo286;
        internal static IPropertyInfo? CachedPropertyInfo287;
        internal static IPropertyInfo? CachedPropertyInfo288;
        internal static IPropertyInfo? CachedPropertyInfo289;
        internal static IPropertyInfo? CachedPropertyInfo290;
        internal static IPropertyInfo? CachedPropertyInfo291;
        internal static IPropertyInfo? CachedPropertyInfo292;
        internal static IPropertyInfo? CachedPropertyInfo293;
        internal static IPropertyInfo? CachedPropertyInfo294;
        internal static IPropertyInfo? CachedPropertyInfo295;
        internal static IPropertyInfo? CachedPropertyInfo296;
        internal static IPropertyInfo? CachedPropertyInfo297;
        internal static IPropertyInfo? CachedPropertyInfo298;
        internal static IPropertyInfo? CachedPropertyInfo299;
        internal static IPropertyInfo? CachedPropertyInfo300;
        internal static IPropertyInfo? CachedPropertyInfo301;
        internal static IPropertyInfo? CachedPropertyInfo302;
        internal static IPropertyInfo? CachedPropertyInfo303;
        internal static IPropertyInfo? CachedPropertyInfo304;
        internal static IPropertyInfo? CachedPropertyInfo305;
        internal static IPropertyInfo? CachedPropertyInfo306;
        internal static IPropertyInfo? CachedPropertyInfo307;
        internal static IPropertyInfo? CachedPropertyInfo308;
        internal static IPropertyInfo? CachedPropertyInfo309;
        internal static IPropertyInfo? CachedPropertyInfo310;
        internal static IPropertyInfo? CachedPropertyInfo311;
        internal static IPropertyInfo? CachedPropertyInfo312;
        internal static IPropertyInfo? CachedPropertyInfo313;
        internal static IPropertyInfo? CachedPropertyInfo314;
        internal static IPropertyInfo? CachedPropertyInfo315;
        internal static IPropertyInfo? CachedPropertyInfo316;
        internal static IPropertyInfo? CachedPropertyInfo317;
        internal static IPropertyInfo? CachedPropertyInfo318;
        internal static IPropertyInfo? CachedPropertyInfo319;
        internal static IPropertyInfo? CachedPropertyInfo320;
        internal static IPropertyInfo? CachedPropertyInfo321;
        internal static IPropertyInfo? CachedPropertyInfo322;
        internal static IPropertyInfo? CachedPropertyInfo323;
        internal static IPropertyInfo? CachedPropertyInfo324;
        internal static IPropertyInfo? CachedPropertyInfo325;
        internal static IPropertyInfo? CachedPropertyInfo326;
        internal static IPropertyInfo? CachedPropertyInfo327;
        internal static IPropertyInfo? CachedPropertyInfo328;
        internal static IPropertyInfo? CachedPropertyInfo329;
        internal static IPropertyInfo? CachedPropertyInfo330;
        internal static IPropertyInfo? CachedPropertyInfo331;
        internal static IPropertyInfo? CachedPropertyInfo332;

        /// <summary>
        /// This is a direct cast, so an instance of another type throws InvalidCastException
        /// instead of giving null. A null instance passes the cast and then fails on the property
        /// read with NullReferenceException. The result is returned as object, so a value-type
        /// property would come back boxed. Being private static, the getter can be reached only
        /// from inside ViewModelBindings, across all of its partial files.
        /// </summary>
        private static object GetBrowseNewComponentFilesCommand(object instance) => ((CoreModsViewModel)instance).BrowseNewComponentFilesCommand;

        /// <summary>
        /// Same shape as the getter above, but for MainViewModel. Nothing is cached, so every call
        /// reads the property's current value and returns it as it is, null included. An instance
        /// that is not a MainViewModel throws on the cast.
        /// </summary>
        private static object GetReferralModalStatusMessage(object instance) => ((MainViewModel)instance).ReferralModalStatusMessage;
    }
}
