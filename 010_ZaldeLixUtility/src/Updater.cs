/*
 * Gives static code Unity's per-frame, fixed-step, late-update and quit callbacks, plus
 * coroutines, through one hidden GameObject made on first use. Any static event accessor or
 * coroutine method reaches it through Instance, which builds the object, keeps it across scene
 * loads and attaches this component. Handlers are stored in four SafeAction fields, one per
 * callback, and each Unity message method invokes its matching field.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZaldeLix.Utility
{
    public sealed partial class Updater : MonoBehaviour
    {
        private static Updater Instance {
            get {
                if (_instance == null) {
                    CreateInstance();
                }
                return _instance;
            }
        }

        /// <summary>
        /// DontDestroyOnLoad keeps the object, and with it every subscription, alive when scenes
        /// change.
        /// </summary>
        private static void CreateInstance() {
            var go = new GameObject();
            go.name = "Updater";
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<Updater>();
        }


        public static event Action UpdateEvent {
            add => Instance._update += value;
            remove => Instance._update -= value;
        }


        public static event Action FixedUpdateEvent {
            add => Instance._fixedUpdate += value;
            remove => Instance._fixedUpdate -= value;
        }


        public static event Action LateUpdateEvent {
            add => Instance._lateUpdate += value;
            remove => Instance._lateUpdate -= value;
        }


        public static event Action OnApplicationQuitEvent {
            add => Instance._onApplicationQuit += value;
            remove => Instance._onApplicationQuit -= value;
        }


        /// <summary>
        /// Coroutines run on the hidden object, so they don't stop when the caller's own object is
        /// destroyed.
        /// </summary>
        public static Coroutine RunCoroutine(IEnumerator routine) {
            return Instance.StartCoroutine(routine);
        }

        public static void EndCoroutine(Coroutine routine) {
            Instance.StopCoroutine(routine);
        }

        private void Update() {
            _update.Invoke();
        }

        private void FixedUpdate() {
            _fixedUpdate.Invoke();
        }

        private void LateUpdate() {
            _lateUpdate.Invoke();
        }

        private void OnApplicationQuit() {
            _onApplicationQuit.Invoke();
        }

        private SafeAction _update = new SafeAction();
        private SafeAction _fixedUpdate = new SafeAction();
        private SafeAction _lateUpdate = new SafeAction();
        private SafeAction _onApplicationQuit = new SafeAction();
    }
}
