/*
 * Wraps a native library's entry points in managed calls and adds a start-up check. The static
 * constructor installs an import resolver first, so the library is loaded from the application's
 * base directory. The two string wrappers pass a 256-character buffer for the native code to fill.
 * VerifyAndStartGuard runs two checks in order and starts the watchdog only when both return 1. If
 * loading or calling the library fails, it shows an error dialog and returns false.
 */
using CodeWalker.GameFiles;
using System;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Notifications
{
    public static class NexusGuardNative
    {
        // Native guard library
        private const string GuardLibrary = "NexusGuard.dll";

        [DllImport(GuardLibrary, EntryPoint = "VerifySystemIntegrity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VerifySystemIntegrity();

        [DllImport(GuardLibrary, EntryPoint = "GetNativeMachineHwid", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetNativeMachineHwid(StringBuilder buffer, int capacity);

        [DllImport(GuardLibrary, EntryPoint = "DerivePayloadKey", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DerivePayloadKey(string input, StringBuilder buffer, int capacity);

        [DllImport(GuardLibrary, EntryPoint = "IsDebuggerPresentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsDebuggerPresentNative();

        [DllImport(GuardLibrary, EntryPoint = "StartNexusWatchdog", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartNexusWatchdog();
        [DllImport(GuardLibrary, EntryPoint = "VerifyVipLicenseNative", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int VerifyVipLicenseNative(string key, string hwid);

        [DllImport(GuardLibrary, EntryPoint = "EnforceAntiTamper", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnforceAntiTamper();

        /// <summary>
        /// A static constructor runs before the first access to any member, so the resolver is
        /// registered before any extern call here triggers a library load.
        /// </summary>
        static NexusGuardNative()
        {
            try
            {
                // The resolver covers every DllImport in this assembly, not just this class.
                // Returning IntPtr.Zero hands the name back to the runtime's default search.
                NativeLibrary.SetDllImportResolver(typeof(NexusGuardNative).Assembly, (string libraryName, System.Reflection.Assembly assembly, System.Runtime.InteropServices.DllImportSearchPath? searchPath) =>
                {
                    // Either of two configured names maps to the same file, the one named by the
                    // first, under the base directory.
                    if (libraryName.Equals(BindingMetadata.Messages.kmc(), StringComparison.OrdinalIgnoreCase) || libraryName.Equals(BindingMetadata.Messages.lyy(), StringComparison.OrdinalIgnoreCase))
                    {
                        string libraryPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BindingMetadata.Messages.kmc());
                        // A missing file or a failed TryLoad falls through to IntPtr.Zero instead
                        // of throwing.
                        if (System.IO.File.Exists(libraryPath) && NativeLibrary.TryLoad(libraryPath, out IntPtr libHandle))
                            return libHandle;
                    }
                    return IntPtr.Zero;
                });
            }
            catch { /* Ignore if resolver already set or fails */ }
        }

        public static string GetMachineHwid()
        {
            // The capacity is passed so the native side knows the buffer size. ToString returns
            // the characters written before the terminating null.
            var builder = new StringBuilder(256);
            GetNativeMachineHwid(builder, builder.Capacity);
            return builder.ToString();
        }

        public static string DerivePayloadKeyText(string input)
        {
            var builder = new StringBuilder(256);
            DerivePayloadKey(input, builder, builder.Capacity);
            return builder.ToString();
        }

        public static bool VerifyAndStartGuard()
        {
            try
            {
                // The || short-circuits, so EnforceAntiTamper runs only after
                // VerifySystemIntegrity returns 1. Any other result, such as 0 or -1, returns
                // false without starting the watchdog.
                if (VerifySystemIntegrity() != 1 || EnforceAntiTamper() != 1)
                    return false;
                StartNexusWatchdog();
                return true;
            }
            catch (DllNotFoundException ex)
            {
                // DllNotFoundException is raised on the first extern call when the resolver and
                // default search both fail to find the library.
                MessageDialog.Show(BindingMetadata.Messages.ktz() + ex.Message, BindingMetadata.Messages.kua(), MessageButtons.OK, MessageIcon.Error);
                return false;
            }
            catch (Exception ex)
            {
                // Other failures, such as a missing entry point, get a different message prefix
                // but the same dialog title.
                MessageDialog.Show(BindingMetadata.Messages.kub() + ex.Message, BindingMetadata.Messages.kua(), MessageButtons.OK, MessageIcon.Error);
                return false;
            }
        }
    }
}
