// Stand-in for Xamarin.Essentials MainThread: the main thread is the one the Xamarin.Forms platform
// services (set by the host) dispatch to; Device.IsInvokeRequired tells whether the caller is off it.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
	public static class MainThread
	{
		public static bool IsMainThread => !Device.IsInvokeRequired;

		/// <summary>Runs the action at once on the main thread, otherwise posts it there.</summary>
		public static void BeginInvokeOnMainThread(Action action)
		{
			if (IsMainThread)
				action();
			else
				Device.BeginInvokeOnMainThread(action);
		}
	}
}
