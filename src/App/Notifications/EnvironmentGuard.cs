/*
 * Runs a start-up check that returns false at the first failed test. It narrows the DLL search
 * paths, scans the top level of the program folder for files with one of three extensions and
 * rejects any not in the allow list or prefix list, showing a warning. It rejects the process when
 * a loaded module name contains one of six fragments, and it requires a machine id of at least 10
 * non-blank characters. Unexpected exceptions also yield false, except those from the search-path
 * call and the module listing, which are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BindingMetadata;

namespace App.Notifications
{
	/// <summary>
	/// Checks the program folder and the loaded modules before start-up.
	/// </summary>
	public static class EnvironmentGuard
	{
		/// <summary>
		/// Combined with the next flag in the call below: 4096 | 2048 = 6144.
		/// </summary>
		private const uint LoadLibrarySearchDefaultDirs = 4096u;

		private const uint LoadLibrarySearchSystem32 = 2048u;

		private static readonly HashSet<string> AllowedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			Messages.kly(), Messages.klz(), Messages.kma(), Messages.kmb(), Messages.kmc(), Messages.kmd(), Messages.kme(),
			Messages.kmf(), Messages.kmg(), Messages.kmh(), Messages.kmi(), Messages.kmj(), Messages.kmk(), Messages.kml(),
			Messages.kmm(), Messages.kmn(), Messages.kmo(), Messages.kmp(), Messages.kmq(), Messages.kmr(), Messages.kms(),
			Messages.kmt(), Messages.kmu(), Messages.kmv(), Messages.kmw(), Messages.kmx(), Messages.kmy()
		};

		[DllImport("kernel32.dll", EntryPoint = "SetDefaultDllDirectories", SetLastError = true)]
		private static extern bool SetDefaultDllDirectories(uint directoryFlags);

		/// <summary>
		/// Exact names are matched case-insensitively through the set's comparer, then three
		/// case-insensitive prefixes are tried; passing any one test allows the file.
		/// </summary>
		private static bool IsAllowed(string fileName)
		{
			if (AllowedFiles.Contains(fileName))
			{
				return true;
			}
			if (fileName.StartsWith(Messages.klh(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			if (fileName.StartsWith(Messages.kli(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			if (fileName.StartsWith(Messages.klj(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return false;
		}

		public static bool IsEnvironmentSafe()
		{
			try
			{
				try
				{
					// Failures are swallowed so the remaining checks still run where this call is
					// unavailable.
					SetDefaultDllDirectories(LoadLibrarySearchDefaultDirs | LoadLibrarySearchSystem32);
				}
				catch
				{
				}

				string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
				if (Directory.Exists(baseDirectory))
				{
					List<string> fileNames = Directory.GetFiles(baseDirectory, Messages.klk(), SearchOption.TopDirectoryOnly)
						.Select(path => Path.GetFileName(path))
						.Where(name => !string.IsNullOrEmpty(name))
						.ToList();
					foreach (string fileName in fileNames)
					{
						if (string.IsNullOrWhiteSpace(fileName))
						{
							continue;
						}
						// Lower-cased so the comparison below ignores case; a null extension falls
						// back to a Messages value.
						string extension = Path.GetExtension(fileName)?.ToLowerInvariant() ?? Messages.kll();
						if (extension == Messages.klm() || extension == Messages.kln() || extension == Messages.klo())
						{
							if (!IsAllowed(fileName))
							{
								// Only the first disallowed file is reported, because the method
								// returns right after the dialog closes.
								MessageDialog.Show(Messages.klp() + fileName + Messages.klq(), Messages.klr(), MessageButtons.Ok, MessageIcon.Warning);
								return false;
							}
						}
					}
				}

				// An error while listing modules skips this test instead of failing the whole
				// check.
				try
				{
					foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
					{
						string moduleName = (module.ModuleName ?? Messages.kll()).ToLowerInvariant();
						// Substring tests on the lower-cased name, so a fragment anywhere in the
						// name matches.
						if (moduleName.Contains(Messages.kls()) || moduleName.Contains(Messages.klt()) || moduleName.Contains(Messages.klu()) || moduleName.Contains(Messages.klv()) || moduleName.Contains(Messages.klw()) || moduleName.Contains(Messages.klx()))
						{
							return false;
						}
					}
				}
				catch
				{
				}

				try
				{
					string hwid = NexusGuardNative.GetMachineHwid();
					// A blank id, or one shorter than 10 characters such as a 9-character id,
					// fails the check; an exception from the call fails it too.
					if (string.IsNullOrWhiteSpace(hwid) || hwid.Length < 10)
					{
						return false;
					}
				}
				catch
				{
					return false;
				}

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
