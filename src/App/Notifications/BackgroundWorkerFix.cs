/*
 * Wraps an Avalonia DispatcherTimer so subscribers get each tick with the wrapper as sender and
 * empty event args. Also declares an empty model base class and a collection of doubles that can
 * be filled from a copied sequence.
 */
using System;
using System.Collections.Generic;
using Avalonia.Threading;

namespace App.Notifications
{
    public class ModelBase
    {
        public ModelBase()
        {
        }
    }

	/// <summary>
	/// Timer that raises its tick on the UI thread.
	/// </summary>
	public class UiTimer
	{
		private readonly DispatcherTimer _worker;

		private EventHandler? _tick;

		public UiTimer()
		{
			_worker = new DispatcherTimer();
			// Subscribed once here; OnWorkerTick then forwards every tick to whatever handlers are
			// attached at that moment, so handlers added after Start still receive ticks.
			_worker.Tick += OnWorkerTick;
		}

		public UiTimer(TimerMode mode) : this()
		{
		}

		public TimeSpan Interval
		{
			get => _worker.Interval;
			set => _worker.Interval = value;
		}

		public bool IsEnabled
		{
			get => _worker.IsEnabled;
			set => _worker.IsEnabled = value;
		}

		public void AddTickHandler(EventHandler handler)
		{
			_tick += handler;
		}

		public void RemoveTickHandler(EventHandler handler)
		{
			_tick -= handler;
		}

		public void Start() => _worker.Start();
		public void Stop() => _worker.Stop();

		private void OnWorkerTick(object? sender, EventArgs e)
		{
			// The delegate is null when no handler is attached, and the tick is then dropped.
			_tick?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// DoubleCollection stub for Avalonia migration
	/// Provides minimal WPF DoubleCollection API surface
	/// </summary>
	public class DoubleCollection : System.Collections.ObjectModel.Collection<double>
	{
		public DoubleCollection() : base()
		{
		}

		/// <summary>
		/// The values are copied into a new list first, so later changes to the source sequence do
		/// not show here.
		/// </summary>
		public DoubleCollection(IEnumerable<double> values) : base(new List<double>(values))
		{
		}
	}
}
