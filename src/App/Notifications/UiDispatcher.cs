/*
 * Routes work to Avalonia's UI thread. The synchronous calls run inline when already on that
 * thread and otherwise wait for the dispatcher to run them, while Post queues without waiting. The
 * async variants wrap the dispatcher's operation task in AwaitableTask or its typed subclass so
 * callers can await it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Threading;
using Bindings;

namespace App.Notifications
{
	/// <summary>
	/// Runs work on the UI thread.
	/// </summary>
	public class UiDispatcher
	{
		public bool CheckAccess()
		{
			return Dispatcher.UIThread.CheckAccess();
		}

		public void Invoke(Action action)
		{
			// Calls already on the UI thread run directly, without going through the dispatcher
			// queue.
			if (CheckAccess())
			{
				action();
				return;
			}
			Dispatcher.UIThread.Invoke(action);
		}

		public T Invoke<T>(Func<T> func)
		{
			if (CheckAccess())
			{
				return func();
			}
			return Dispatcher.UIThread.Invoke(func);
		}

		/// <summary>
		/// Queues the action on the UI thread and returns at once.
		/// </summary>
		public void Post(Action action)
		{
			Dispatcher.UIThread.Post(action);
		}

		/// <summary>
		/// Unlike Invoke, this always goes through the dispatcher, even on the UI thread, and the
		/// wrapped task completes once the action has run.
		/// </summary>
		public AwaitableTask InvokeAsync(Action action)
		{
			return new AwaitableTask(Dispatcher.UIThread.InvokeAsync(action).GetTask());
		}

		public AwaitableTaskResult<T> InvokeAsync<T>(Func<T> func)
		{
			return new AwaitableTaskResult<T>(Dispatcher.UIThread.InvokeAsync(func).GetTask());
		}
	}

	public class AwaitableTask
	{
		private readonly System.Threading.Tasks.Task _task;

		public AwaitableTask(System.Threading.Tasks.Task task)
		{
			_task = task;
		}

		public System.Threading.Tasks.Task Task => _task;

		/// <summary>
		/// Returns the wrapped task's awaiter, so awaiting through it behaves the same as awaiting
		/// the Task property.
		/// </summary>
		public TaskAwaiter GetAwaiter2()
		{
			return Task.GetAwaiter();
		}
	}
}

namespace Bindings
{
	public class AwaitableTaskResult<T> : App.Notifications.AwaitableTask
	{
		private readonly System.Threading.Tasks.Task<T> _typedTask;

		/// <summary>
		/// The same task goes to the base, so Task and TypedTask refer to one object.
		/// </summary>
		public AwaitableTaskResult(System.Threading.Tasks.Task<T> task) : base(task)
		{
			_typedTask = task;
		}

		public System.Threading.Tasks.Task<T> TypedTask => _typedTask;

		public TaskAwaiter<T> GetResultAwaiter()
		{
			return TypedTask.GetAwaiter();
		}
	}
}
