/*
 * Declares an empty abstract module base and, in the Bindings namespace, a sealed default module
 * plus a download task that exposes a content source, a stream and a location.
 */
using System;
using System.IO;
using App.Notifications;

namespace App.Notifications
{
	public abstract class ModuleBase
	{
		protected ModuleBase()
		{
		}
	}
}

namespace Bindings
{
	public sealed class DefaultModule : ModuleBase
	{
		public DefaultModule()
		{
		}

		public DefaultModule(object targetType)
		{
		}
	}

	public class DownloadTask : ModelBase
	{
		public void Reset()
		{
		}

		public void Release()
		{
		}

		public ContentSource Source { get; set; }
		public Stream? Content { get; set; }
		public Uri? Location { get; set; }

		public void Finish()
		{
		}
	}
}
