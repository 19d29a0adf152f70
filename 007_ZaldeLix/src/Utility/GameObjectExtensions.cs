/*
 * Extension methods on GameObject test scene membership, fetch or add components, and route Unity
 * callbacks for destroy, child-list change and parent change to delegates. Subscribing adds the
 * matching forwarder component on first use and attaches the handler to its event. Unsubscribing
 * loads every forwarder of that type into a static list shared across calls, detaches the handler
 * from each one and clears the list. The forwarder components stay on the object after
 * unsubscribing.
 */
using System;
using System.Collections.Generic;
using ZaldeLix;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Utility
{
	using SceneManager = UnityEngine.SceneManagement.SceneManager;
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Reused lists that receive GetComponents results, so unsubscribing does not allocate a
		/// new list on each call.
		/// </summary>
		private static readonly List<OnDestroyEventForwarder> ON_DESTROY_EVENT_FORWARDER_BUFFER = new List<OnDestroyEventForwarder>();
		private static readonly List<OnTransformChildrenChangedEventForwarder> ON_TRANSFORM_CHILDREN_CHANGED_EVENT_FORWARDER_BUFFER = new List<OnTransformChildrenChangedEventForwarder>();
		private static readonly List<OnTransformParentChangedEventForwarder> ON_TRANSFORM_PARENT_CHANGED_EVENT_FORWARDER_BUFFER = new List<OnTransformParentChangedEventForwarder>();

		public static bool IsPartOfActiveScene(this GameObject gameObject) => gameObject.IsPartOfScene(SceneManager.GetActiveScene());
		public static bool IsPartOfScene(this GameObject gameObject, Scene scene)
		{
			// Unity's null check also rejects destroyed objects, and they report false.
			return gameObject != null && gameObject.scene == scene;
		}
		/// <summary>
		/// Will return the supplying component. If component is missing, it will add the component
		/// </summary>
		public static T GetCreateComponent<T>(this GameObject gameObject) where T : Component
		{
			// A null or destroyed object yields null, and nothing is added.
			if (gameObject == null)
				return null;
			T component = gameObject.GetComponent<T>();
			if (component == null)
			{
				component = gameObject.AddComponent<T>();
			}
			return component;
		}
		
		/// <summary>
		/// Instantiates the supplied gameObject and attempts to get the specified T component
		/// </summary>
		public static T InstantiateGetComponent<T>(this GameObject gameObject) where T : Component
		{
			if (gameObject == null) 
				return null;
		    
			// The clone is created before the lookup, so a null result can still leave a new
			// object in the scene when T is absent from its root.
			var newGameObject = UnityEngine.Object.Instantiate(gameObject);
			if (newGameObject == null)
			{
				BedLog.LogError("Supplied GameObject is null");
				return null;
			}
			return newGameObject.GetComponent<T>();
		}

		public static void SubscribeOnDestroy(this GameObject gameObject, Action<GameObject> onDestroyHandler)
		{
			if (gameObject == null)
				return;
			// An existing forwarder is reused, so all handlers on one object share a single
			// component. Subscribing the same handler twice adds it twice, and one unsubscribe
			// then removes only one of them.
			var forwarder = gameObject.GetCreateComponent<OnDestroyEventForwarder>();
			forwarder.DestroyEvent += onDestroyHandler;
		}
		public static void UnsubscribeOnDestroy(this GameObject gameObject, Action<GameObject> onDestroyHandler)
		{
			if (gameObject == null)
				return;
			
			// Every forwarder of this type is fetched, so the handler is detached even if more
			// than one was added.
			gameObject.GetComponents(ON_DESTROY_EVENT_FORWARDER_BUFFER);
			if (ON_DESTROY_EVENT_FORWARDER_BUFFER.Count > 0)
			{
				for (int i = 0; i < ON_DESTROY_EVENT_FORWARDER_BUFFER.Count; i++)
				{
					ON_DESTROY_EVENT_FORWARDER_BUFFER[i].DestroyEvent -= onDestroyHandler;
				}
				// Clearing drops the component references so the shared list holds nothing between
				// calls.
				ON_DESTROY_EVENT_FORWARDER_BUFFER.Clear();
			}
		}
		public static void SubscribeOnTransformChildrenChanged(this GameObject gameObject, Action<Transform> onTransformChildrenChangedHandler)
		{
			if (gameObject == null)
				return;
			// Same pattern as SubscribeOnDestroy, with a forwarder that raises the event when the
			// child list changes.
			var forwarder = gameObject.GetCreateComponent<OnTransformChildrenChangedEventForwarder>();
			forwarder.TransformChildrenChanged += onTransformChildrenChangedHandler;
		}
		public static void UnsubscribeOnTransformChildrenChanged(this GameObject gameObject, Action<Transform> onTransformChildrenChangedHandler)
		{
			if (gameObject == null)
				return;
			// Same shared-list pattern as UnsubscribeOnDestroy, using this event's own list.
			gameObject.GetComponents(ON_TRANSFORM_CHILDREN_CHANGED_EVENT_FORWARDER_BUFFER);
			if (ON_TRANSFORM_CHILDREN_CHANGED_EVENT_FORWARDER_BUFFER.Count > 0)
			{
				for (int i = 0; i < ON_TRANSFORM_CHILDREN_CHANGED_EVENT_FORWARDER_BUFFER.Count; i++)
				{
					ON_TRANSFORM_CHILDREN_CHANGED_EVENT_FORWARDER_BUFFER[i].TransformChildrenChanged -= onTransformChildrenChangedHandler;
				}
				ON_TRANSFORM_CHILDREN_CHANGED_EVENT_FORWARDER_BUFFER.Clear();
			}
		}
		public static void SubscribeOnTransformParentChanged(this GameObject gameObject, Action<Transform> onTransformParentChangedHandler)
		{
			if (gameObject == null)
				return;
			// Same pattern as SubscribeOnDestroy, with a forwarder that raises the event when the
			// parent changes.
			var forwarder = gameObject.GetCreateComponent<OnTransformParentChangedEventForwarder>();
			forwarder.TransformParentChanged += onTransformParentChangedHandler;
		}
		public static void UnsubscribeOnTransformParentChanged(this GameObject gameObject, Action<Transform> onTransformParentChangedHandler)
		{
			if (gameObject == null)
				return;
			
			gameObject.GetComponents(ON_TRANSFORM_PARENT_CHANGED_EVENT_FORWARDER_BUFFER);
			if (ON_TRANSFORM_PARENT_CHANGED_EVENT_FORWARDER_BUFFER.Count > 0)
			{
				for (int i = 0; i < ON_TRANSFORM_PARENT_CHANGED_EVENT_FORWARDER_BUFFER.Count; i++)
				{
					ON_TRANSFORM_PARENT_CHANGED_EVENT_FORWARDER_BUFFER[i].TransformParentChanged -= onTransformParentChangedHandler;
				}
				ON_TRANSFORM_PARENT_CHANGED_EVENT_FORWARDER_BUFFER.Clear();
			}
		}
	}
}
