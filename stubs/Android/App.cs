// Stand-in for Android's activities, intents and main thread (Mono.Android): an activity started
// with an intent is created and its OnCreate run; the main thread runs posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Content.Context
	{
		/// <summary>The activity in front, the last one started and not finished.</summary>
		public static Activity Current { get; private set; }

		public bool IsFinishing { get; private set; }

		protected virtual void OnCreate(OS.Bundle savedInstanceState)
		{
		}

		/// <summary>Called when another activity comes in front of this one, or the device leaves the app.</summary>
		public virtual void OnStop()
		{
		}

		public static Activity Start(Type type)
		{
			var previous = Current;
			var activity = (Activity)Activator.CreateInstance(type);
			Current = activity;
			if (previous?.IsFinishing == false)
				previous.OnStop();
			activity.OnCreate(null);
			return activity;
		}

		public void StartActivity(Content.Intent intent) => Start(intent.Type);

		public void Finish() => IsFinishing = true;
	}
}

namespace Android.Content
{
	public class Context
	{
		/// <summary>The app's private files folder on the device.</summary>
		public static string FilesDir { get; set; } = "device-data";
	}

	public class Intent
	{
		public Context Context { get; }
		public Type Type { get; }

		public Intent(Context context, Type type)
		{
			Context = context;
			Type = type;
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}

	/// <summary>
	/// The main thread's message loop: work posted from any thread runs on the main thread, in order.
	/// </summary>
	public sealed class Looper : SynchronizationContext
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static Thread mainThread;
		static int pending;

		public static bool IsMainThread => Thread.CurrentThread == mainThread;

		/// <summary>Makes the calling thread the main thread.</summary>
		public static void Prepare()
		{
			mainThread = Thread.CurrentThread;
			SetSynchronizationContext(new Looper());
		}

		public static void Post(Action action) => queue.Add(action);

		public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => d(state);

		// Async void methods started on the main thread count as work under way until they end.
		public override void OperationStarted() => Interlocked.Increment(ref pending);

		public override void OperationCompleted() => Interlocked.Decrement(ref pending);

		/// <summary>
		/// Runs posted work on the calling main thread until nothing is queued or under way, or the
		/// time is up.
		/// </summary>
		public static void RunUntilIdle(int milliseconds = 20000)
		{
			var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
			while (DateTime.UtcNow < deadline)
			{
				if (queue.TryTake(out var action, Volatile.Read(ref pending) > 0 ? 50 : 0))
					action();
				else if (Volatile.Read(ref pending) <= 0)
					return;
			}
		}
	}
}
