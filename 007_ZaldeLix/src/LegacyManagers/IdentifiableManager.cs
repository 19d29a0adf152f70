/*
 * Keeps a per-scene registry that maps short identifiers to IIdentifiable objects, alongside a
 * list of the registered StateBehaviours. The instance is claimed in Start or found or created
 * lazily through Instance. Initialize resets both collections and parents the object under the
 * scene manager root. The static Add, Remove and Get forward to the instance, so calling any of
 * them can create the manager. A StateBehaviour joins the list only when its identifier is
 * accepted into the map.
 */
using ZaldeLix.Identifiable;
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix.LegacyManagers
{
    public class IdentifiableManager : MonoBehaviour
    {
        private static IdentifiableManager instance;

        /// <summary>
        /// Holds at most one object per identifier; an entry whose Unity object has been destroyed
        /// can be taken over by a new registrant.
        /// </summary>
        private Dictionary<short, IIdentifiable> identifiables;

        /// <summary>
        /// Initialize replaces whatever was serialized here with a fresh empty list of capacity
        /// 4096.
        /// </summary>
        [SerializeField]
        private List<StateBehaviour> stateBehaviours;

        public static IdentifiableManager Instance
        {
            get
            {
                EnsureExistence();
                return instance;
            }
        }

        /// <summary>
        /// Same claim-or-discard pattern as the other managers; a duplicate removes only its
        /// component, and a manager already cached by EnsureExistence skips both branches.
        /// </summary>
        private void Start()
        {
            if(instance == null)
            {
                instance = this;
                Initialize();
            }
            else if(instance != this)
            {
                Debug.LogWarning("Multiple Identifiable Manager Managers in scene.");
                Destroy(this);
            }
        }

        #region Instance Creation

        /// <summary>
        /// Reuses the cached instance, else finds one in loaded scenes, else creates a GameObject
        /// with the component; the result is cached and initialized here.
        /// </summary>
        private static void EnsureExistence()
        {
            if(IdentifiableManager.instance != null)
                return;

            var instance = FindObjectOfType<IdentifiableManager>();

            if(instance == null)
            {
                var managerObject = new GameObject(nameof(IdentifiableManager), typeof(IdentifiableManager));
                instance = managerObject.GetComponent<IdentifiableManager>();
            }

            IdentifiableManager.instance = instance;

            instance.Initialize();
        }

        private void Initialize()
        {
            identifiables = new Dictionary<short, IIdentifiable>();
            stateBehaviours = new List<StateBehaviour>(4096);

            // The scene root is not marked DontDestroyOnLoad, so this manager and its registry go
            // away with the scene.
            var managersRoot = ManagerRoot.SceneRoot;
            transform.parent = managersRoot;
        }

        #endregion

        #region Accesors

        /// <summary>
        /// Returns the live list itself, so changes made by callers affect the registry directly.
        /// </summary>
        public static List<StateBehaviour> StateBehaviours => Instance.stateBehaviours;

        public static void Add(StateBehaviour stateBehaviour)
        {
            Instance.AddInternal(stateBehaviour);
        }

        public static void Add(IIdentifiable identifiable)
        {
            Instance.AddInternal(identifiable);
        }

        public static void Remove(StateBehaviour stateBehaviour)
        {
            Instance.RemoveInternal(stateBehaviour);
        }

        public static void Remove(IIdentifiable identifiable)
        {
            Instance.RemoveInternal(identifiable);
        }

        /// <summary>
        /// The list add is gated on the map add, so refused or duplicate identifiers never enter
        /// stateBehaviours.
        /// </summary>
        private bool AddInternal(StateBehaviour stateBehaviour)
        {
            if(AddInternal(stateBehaviour as IIdentifiable))
            {
                stateBehaviours.Add(stateBehaviour);
                return true;
            }

            return false;

        }

        private void RemoveInternal(StateBehaviour stateBehaviour)
        {
            stateBehaviours.Remove(stateBehaviour);
            RemoveInternal(stateBehaviour as IIdentifiable);
        }

        /// <summary>
        /// Removal is keyed only by identifier, so it clears whichever object currently holds that
        /// key.
        /// </summary>
        private void RemoveInternal(IIdentifiable identifiable)
        {
            identifiables.Remove(identifiable.Identifier);
        }

        private bool AddInternal(IIdentifiable identifiable)
        {
            // Identifiers equal to Identifier.Error, -1 or 0 are always refused.
            switch(identifiable.Identifier)
            {
                case (short)Identifier.Error: return false;
                case -1: return false;
                case 0: return false;
            }

            var identifier = identifiable.Identifier;

            // For a taken key, the cast to UnityEngine.Object makes == use Unity's overload, so a
            // destroyed holder compares equal to null. For example, if id 12 belongs to a
            // destroyed object, a new object with id 12 replaces it and true is returned, while a
            // live holder keeps the key and false is returned.
            if(identifiables.TryGetValue(identifier, out IIdentifiable existingIdentifiable))
            {
                if((UnityEngine.Object)existingIdentifiable == null)
                {
                    identifiables[identifier] = identifiable;
                    return true;
                }
            }
            else
            {
                identifiables.Add(identifiable.Identifier, identifiable);
                return true;
            }

            return false;
        }

        public static T Get<T>(Identifier identfier) where T : IIdentifiable
        {
            return Get<T>((short)identfier);
        }

        public static T Get<T>(short identfier) where T : IIdentifiable
        {
            return Instance.GetInternal<T>(identfier);
        }

        /// <summary>
        /// A missing key and an object of the wrong type both yield default(T), which is null for
        /// reference types.
        /// </summary>
        private T GetInternal<T>(short identifier) where T : IIdentifiable
        {
            identifiables.TryGetValue(identifier, out IIdentifiable identifiable);

            return identifiable is T typedIdentifiable ? typedIdentifiable : default(T);
        }

        #endregion
    }
}
