/*
 * Abstract base for named entries that carry a category, source, aliases, arguments, an icon path
 * and three flags, with a tri-state Evaluate that subclasses implement.
 */
using System;
using BindingMetadata;

namespace App.Notifications
{
	public abstract class EntryBase
	{
		protected EntryBase()
		{
		}

		public string Name { get; set; } = string.Empty;

		public string Category { get; set; } = string.Empty;

		public string Source { get; set; } = string.Empty;

		public string[] Aliases { get; set; } = Array.Empty<string>();

		public string Arguments { get; set; } = string.Empty;

		public string IconPath { get; set; } = string.Empty;

		public bool IsEnabled { get; set; }

		public bool IsVisible { get; set; }

		public bool IsPinned { get; set; }

		public abstract bool? Evaluate();

		public virtual bool? Evaluate(object parameter)
		{
			return Evaluate();
		}

		protected string EncodeArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return Messages.kle();
			}
			// Each '|' becomes a null character and a Messages suffix is appended; null or empty
			// input returns a separate Messages value instead.
			return value.Replace('|', '\0') + Messages.klf();
		}
	}
}
