using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaldeLix.Assets;
using ZaldeLix.Async;
using ZaldeLix.LegacyManagers;
using ZaldeLix.Utility;
using JetBrains.Annotations;
using UnityEngine.Scripting;

namespace ZaldeLix.Platforms.NintendoSwitch
{
	/// <summary>
	/// Provides platform management for the Nintendo Switch, including save data storage.
	/// </summary>
	[DefaultNiceness(+10)]
	[Preserve]
	public sealed partial class NintendoSwitchManager : IAssetInitializer
	{
		/// <summary>
		/// A user identifier granted to a specific user in the current session. This should be used to namespace
		/// local save data to individual users.
		/// </summary>
		public static Uid UserId { get; private set; }

		/// <summary>
		/// The mount name of the Personal Storage, used to prepend filenames for operations.
		/// </summary>
		public static string MountName { get; private set; }

		/// <summary>
		/// Class containing APIs for receiving notifications.
		/// </summary>
		public partial class Notification
		{
			/// <summary>
			/// Settings for dealing with transitions to and from the Unstable state. See <see cref="FocusState"/> for more info.
			/// </summary>
			public enum FocusHandlingMode
			{
				/// <summary>
				/// The game will pause and notify the player via an event using <see cref="NintendoSwitchManager.Notification"/>.<see cref="FocusStateChanged"/> event. Note that the player will
				/// still need to issue their own explicit save.
				/// </summary>
				SuspendAndNotify
			}

			/// <summary>
			/// Defines the possible messages that can be received.
			/// </summary>
			public enum Message
			{
				/// <summary>
				/// A change in Focus state.
				/// </summary>
				FocusStateChanged,

				/// <summary>
				/// The application has resumed.
				/// </summary>
				Resume,

				/// <summary>
				/// A a change in Operation mode.
				/// </summary>
				OperationModeChanged,

				/// <summary>
				/// An update of the performance of the system state.
				/// </summary>
				PerformanceModeChanged,
			
				/// <summary>
				/// A notification that the game is about to close.
				/// </summary>
				ExitRequest,
			}

			/// <summary>
			/// Occurs when receiving a notification from the system software. There are separate events for the various <see cref="Message"/> types.
			/// </summary>
			public static event Action<Message> notificationMessageReceived;
		}

		/// <summary>
		/// Values match the integers assigned below; keep them stable if the modes are stored or
		/// compared as numbers.
		/// </summary>
		public class Operation
		{
			public enum OperationMode
			{
				Handheld  = 0,
				Console   = 1,
			}

			public static OperationMode mode;
		}

		public enum ExitHandlerResponse
		{
			Wait,
			Finished,
		}

		public partial class Performance
		{
			public static PerformanceMode mode;
		}

		/// <summary>
		/// Set the boost mode flag on or off
		/// </summary>
		/// <param name="active">True to enable boost mode</param>
		public static void SetBoostMode(bool active)
		{
			
		}

		/// <summary>
		/// Placeholder for operations that require an opaque handle to a nintendo switch user, such as
		/// obtaining a <see cref="Uid"/>
		/// </summary>
		private class UserHandle
		{

		}

		/// <summary>
		/// Provides access to a Switch system encoded user identifier per user account.
		/// </summary>

		public class Uid
		{

		}
		private class Account
		{
		}

		/// <summary>
		/// Placeholder class for result operations of some asynchronous tasks.
		/// </summary>
		private class Result
		{
		}

		/// <summary>
		/// All registered exit handlers.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<object> exitHandlers = new System.Collections.Generic.HashSet<object>();

		/// <summary>
		/// True while the exit request is still being delivered to its subscribers.
		/// </summary>
		private static volatile bool dispatchingExitRequest;

		/// <summary>
		/// Raised when the exit request for the exit request interval component occurs. The <see cref="ExitHandlerResponse"/> could
		/// be sent from the caller to notify the Nintendo Switch Manager that the application is available to be closed.
		/// </summary>
		public delegate void ExitHandlerCallback([NotNull] object                    handler,
		                                         [NotNull] ExitHandlerResponse response);

		/// <summary>
		/// Occurs when some callback sends a <see cref="ExitHandlerResponse"/>.
		/// </summary>
		/// <param name="handler">The unique handler.</param>
		/// <param name="response">The response.</param>
		private static void HandleExitHandlerCallback([NotNull] object                    handler,
		                                              [NotNull] ExitHandlerResponse response)
		{
			BedLog.Log($"Exit handler [{handler}]: {response}");
			
			// Wait registers the handler and Finished removes it; the set makes repeated Wait or
			// Finished calls from one handler harmless.
			switch (response)
			{
				case ExitHandlerResponse.Wait:
					exitHandlers.Add(handler);
					break;

				case ExitHandlerResponse.Finished:
					exitHandlers.Remove(handler);
					break;
			}

			// Exit runs once the set is empty and every subscriber has received the request.
			if (!dispatchingExitRequest && !exitHandlers.Any())
			{
				// There is no reason to stall the interval exit, since all callbacks have
				// been handled.
				Exit();
			}
		}
		
		/// <summary>
		/// Exit subscribers receive a callback instead of returning a value, so each one can answer
		/// later, from any thread, via the handler callback.
		/// </summary>
		private static readonly SafeAction<ExitHandlerCallback> exitRequestReceived =
			new SafeAction<ExitHandlerCallback>();

		/// <summary>
		/// Occurs when the an exit request is opened.
		/// </summary>
		public static event Action<ExitHandlerCallback> ExitRequestReceived
		{
			add => exitRequestReceived.Subscribe(value);
			remove => exitRequestReceived.Unsubscribe(value);
		}

		/// <summary>
		/// Gets whether a file exists with the provided name.
		/// </summary>
		/// <param name="unmountedFileName">Name of the file without a mount name.</param>
		/// <returns></returns>
		public static bool FileExists(string unmountedFileName)
		{
			return false;
		}

		/// <summary>
		/// Gets the Personal Storage location of a file.
		/// </summary>
		/// <param name="path">The requested path.</param>
		/// <returns>A path with the Personal Storage mount name and path appended.</returns>
		public static string GetMountedPath(string path)
		{
			// For example, mount "save" and path "a.sav" give "save:/a.sav".
			return MountName + ":/" + path;
		}
		#region Focus
		private static SafeAction<Notification.FocusState> focusStateChanged = new SafeAction<Notification.FocusState>();

		/// <summary>
		/// Settings for setting how the game should handle a switch of states.
		/// </summary>
		public static Notification.FocusHandlingMode focusHandlingMode = Notification.FocusHandlingMode.SuspendAndNotify;
		
		/// <summary>
		/// Occurs when the focus has been granted or removed.
		/// </summary>
		public static event Action<Notification.FocusState> FocusStateChanged
		{
			add => focusStateChanged.Subscribe(value);
			remove => focusStateChanged.Unsubscribe(value);
		}

		private static void NotifyFocusStateChanged(Notification.FocusState focusState)
		{
			BedLog.Log($"Focus state is now: {focusState}");
			// Subscribers receive the state queried at call time, not the focusState argument.
			focusStateChanged.Invoke(Notification.GetCurrentFocusState());
		}
		#endregion
		#region Resume
		private static SafeAction onResume = new SafeAction();

		/// <summary>
		/// Occurs when switch resumes the application.
		/// </summary>
		public static event Action OnResume
		{
			add => onResume.Subscribe(value);
			remove => onResume.Unsubscribe(value);
		}

		private static void NotifyOnResume()
		{
			BedLog.Log($"Application resumed");
			onResume.Invoke();
		}
		#endregion
		#region Operation Mode
		private static SafeAction<Operation.OperationMode> operationModeChanged = new SafeAction<Operation.OperationMode>();
		
		/// <summary>
		/// Occurs when the changes from Docked mode to Handheld mode and vice versa.
		/// </summary>
		public static event Action<Operation.OperationMode> OperationModeChanged
		{
			add => operationModeChanged.Subscribe(value);
			remove => operationModeChanged.Unsubscribe(value);
		}

		private static void NotifyOperationModeChanged(Operation.OperationMode operationMode)
		{
			BedLog.Log($"Operation mode is now: {operationMode}");
			// Subscribers get the current Operation.mode, not the operationMode argument.
			operationModeChanged.Invoke(Operation.mode);
		}
		#endregion
		#region Performance mode
		private static SafeAction<Performance.PerformanceMode> performanceModeChanged = new SafeAction<Performance.PerformanceMode>();

		/// <summary>
		/// Occurs when you change from or to boost mode.
		/// </summary>
		public static event Action<Performance.PerformanceMode> PerformanceModeChanged
		{
			add => performanceModeChanged.Subscribe(value);
			remove => performanceModeChanged.Unsubscribe(value);
		}

		private static void NotifyPerformanceModeChanged(Performance.PerformanceMode performanceMode)
		{
			BedLog.Log($"Performance mode is now: {performanceMode}");
			// Subscribers get the current Performance.mode, not the performanceMode argument.
			performanceModeChanged.Invoke(Performance.mode);
		}
		#endregion
		#region Exit

		/// <summary>
		/// Flag for whether the interval for exit notifications are active during gameplay.
		/// </summary>
		public static bool wrapGameStateInExitRequestInterval = true;
		private static void NotifyExitRequest()
		{
			BedLog.Log("Application exit imminent");
			// With no subscribers the exit proceeds at once instead of waiting for handler
			// responses.
			if (exitRequestReceived.Count > 0)
			{
				dispatchingExitRequest = true;
				try
				{
					exitRequestReceived.Invoke(HandleExitHandlerCallback);
				}
				finally
				{
					dispatchingExitRequest = false;
				}

				if (!exitHandlers.Any())
				{
					Exit();
				}
			}
			else
			{
				Exit();
			}
		}
		private static void HandleNotificationMessageReceived(Notification.Message message)
		{
			switch (message)
			{
				case Notification.Message.FocusStateChanged:
					NotifyFocusStateChanged(Notification.GetCurrentFocusState());
					break;

				case Notification.Message.Resume:
					NotifyOnResume();
					break;

				case Notification.Message.OperationModeChanged:
					NotifyOperationModeChanged(Operation.mode);
					break;

				case Notification.Message.PerformanceModeChanged:
					NotifyPerformanceModeChanged(Performance.mode);
					break;

				case Notification.Message.ExitRequest:
					NotifyExitRequest();
					break;
			}
		}

		/// <summary>
		/// Leaves the exit request handling section when the game state is wrapped in it.
		/// </summary>
		private static void Exit()
		{
			// The exit section is left only when gameplay is wrapped; otherwise the interval is
			// controlled through SetExitNotificationIntervalActive.
			if (wrapGameStateInExitRequestInterval)
			{
				SetExitNotificationIntervalActiveInternal(false);
			}
		}

		/// <summary>
		/// Enables or disables the Notification Interval component.
		/// </summary>
		/// <param name="active"></param>
		public static void SetExitNotificationIntervalActive(bool active)
		{
			// Users settings within enabled/disabled scope of Wrap Game State determine if this should work
			if (!wrapGameStateInExitRequestInterval)
			{
				SetExitNotificationIntervalActiveInternal(active);
			}
		}
		private static void SetExitNotificationIntervalActiveInternal(bool active)
		{
			var action = active ? (Action)Notification.EnterExitRequestHandlingSection : Notification.LeaveExitRequestHandlingSection;
			// The section change must happen on the main thread; off-thread callers block until it
			// has run there.
			if (ThreadManager.IsMainThread)
			{
				action();
			}
			else
			{
				SemaphoreAsyncResult.RunMainThread(action).WaitOne();
			}
		}
		#endregion

		/// <summary>
		/// Obtains the current language setting of the system.
		/// </summary>
		/// <returns>A BCP 47 string, as per the official documentation.</returns>
		public static string GetLanguage()
		{
			return string.Empty;
		}
		private static void SetResolution(Operation.OperationMode mode)
		{
			switch (mode)
			{
				case Operation.OperationMode.Handheld:
					
					break;
				case Operation.OperationMode.Console:

					break;
			}
		}

		public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
		{
			// Completes synchronously with Success; the await returns without yielding.
			var tcs = new TaskCompletionSource<AssetInitializationResult>();
			tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
			return await tcs.Task;
		}
	}
}
