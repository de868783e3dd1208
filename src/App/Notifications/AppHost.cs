/*
 * Holds process-wide application state reached through a lazily created singleton: a UI
 * dispatcher, a replaceable tree of resource dictionaries and one boxed state value. Shutdown
 * prefers the Avalonia desktop lifetime and otherwise ends the process, with exit code 0 either
 * way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace App.Notifications
{
	public class ResourceNode : Dictionary<object, object>
	{
		public Collection<ResourceNode> Children { get; } = new Collection<ResourceNode>();

		public Uri? Uri { get; set; }
	}

	public class StateBox
	{
		public object? Value { get; set; }
	}

	public class AppHost
	{
		private static AppHost? _instance;

		public static AppHost Instance => _instance ??= new AppHost();

		public UiDispatcher Dispatcher { get; } = new UiDispatcher();

		public ResourceNode RootNode { get; set; } = new ResourceNode();

		public StateBox State { get; set; } = new StateBox();

		public void Shutdown()
		{
			if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
			{
				desktop.Shutdown(0);
				return;
			}
			// Reached when no application is running or its lifetime is not a classic desktop one.
			Environment.Exit(0);
		}
	}
}
