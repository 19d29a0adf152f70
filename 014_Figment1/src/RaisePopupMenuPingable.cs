/*
 * Raises a popup on an appear ping by invoking the OnRequestPopup subscribers with its options and
 * a response callback. The answer goes to the UnityEvents and to two trigger collections, and is
 * kept as the behaviour's saved state. Propagate replays the stored answer to both collections,
 * and StateBehaviourType and Receivers are derived from the same two collections.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;
using LinqExtensions;
using UnityEngine;
using UnityEngine.Events;

using Object = UnityEngine.Object;

public sealed class RaisePopupMenuPingable : PingableStateBehaviour, IManualLocalizationMigrator
{
        public PopupMenuComponent.PopupOptions options;

        public BehaviourTriggerCollection onAcceptBehaviours;
        public BehaviourTriggerCollection onDeclineBehaviours;

        public UnityEvent onAccept;
        public UnityEvent onDecline;

        /// <summary>
        /// The last answer, false by default. Before any popup has been answered, Propagate
        /// therefore sends true to the decline collection and false to the accept collection.
        /// </summary>
        bool accept;

        /// <summary>
        /// Add and remove forward to a SafeAction, so subscribers are stored in requestPopup.
        /// </summary>
        public event Action<PopupMenuComponent.PopupOptions, Action<bool>> OnRequestPopup
        {
                add => requestPopup.Subscribe(value);
                remove => requestPopup.Unsubscribe(value);
        }

        private SafeAction<PopupMenuComponent.PopupOptions, Action<bool>> requestPopup =
                new SafeAction<PopupMenuComponent.PopupOptions, Action<bool>>();

        protected override void Start()
        {
                base.Start();
                ActivatableManager.RegisterSender(this);
        }

        public override void Propagate()
        {
                onAcceptBehaviours.Propagate(this, accept);
                onDeclineBehaviours.Propagate(this, !accept);
        }

        public void DoPopup()
        {
                // Each subscriber receives HandlePopupResponse as its callback, so the answer
                // returns here.
                requestPopup.Invoke(options, HandlePopupResponse);
        }

        void HandlePopupResponse(bool accepted)
        {
                if (accepted)
                {
                        onAccept.Invoke();
                }
                else
                {
                        onDecline.Invoke();
                }

                // Both collections are invoked every time, one with true and the other with false;
                // for example, accepted = false gives accept false and decline true.
                onAcceptBehaviours.Invoke(this, accepted);
                onDeclineBehaviours.Invoke(this, !accepted);

                // Stored after the triggers fire, so GetState and Propagate report this answer
                // from now on.
                accept = accepted;
        }

        public override void SetState(IReader reader)
        {
                // Reads the one boolean that GetState writes; both must stay in the same format.
                accept = reader.ReadBoolean();
        }

        public override void GetState(IWriter writer)
        {
                writer.Write(accept);
        }

        public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay,
                int index)
        {
                if (parameter.parameterType == PingParameterType.None)
                {
                        base.Ping(sender, parameter, animationDelay, index);
                }
                else
                {
                        LogWrongTypeError(parameter);
                }
        }

        public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
        {
                if (parameter.parameterType == PingParameterType.None)
                {
                        DoPopup();
                }
                else
                {
                        LogWrongTypeError(parameter);
                }
        }

        /// <summary>
        /// The smaller of the two collections' state types, each queried with
        /// IdentifiableStateTypes.MAX, compared as ints through Mathf.Min.
        /// </summary>
        public override IIdentifiableStateType StateBehaviourType =>
                (IIdentifiableStateType) Mathf.Min((int) onAcceptBehaviours.GetStateType(IdentifiableStateTypes.MAX),
                        (int) onDeclineBehaviours.GetStateType(IdentifiableStateTypes.MAX));

        public override IEnumerable<IActivationNode> Receivers => onAcceptBehaviours.Receivers
                .Concat(onDeclineBehaviours.Receivers);

        public void MigrateLocalization()
        {
                // Copies the hidden LocalizationID fields into the Localization fields that
                // PopupMenuComponent reads.
                options.LOCALIZATION_text = options.text;
                options.LOCALIZATION_acceptText = options.acceptText;
                options.LOCALIZATION_backText = options.backText;
        }
}
