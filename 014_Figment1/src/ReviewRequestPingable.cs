/*
 * Pingable behaviour that, when pinged with an Int parameter, checks whether the current scene is
 * listed for a review request. The list comes from the remote setting REMOTE_SETTING when that key
 * exists, and from FALLBACK_SCENES otherwise. It is matched against the name of the current scene
 * mapping.
 */
using System;
using ZaldeLix.Assets;
using ZaldeLix.Identifiable;
using ZaldeLix.Persistence;
using ZaldeLix.State;
using UnityEngine;

public class ReviewRequestPingable : PingableStateBehaviour
{
    private const string FALLBACK_SCENES = "w01_l02;w02_l06;w03_l03";
    private const string REMOTE_SETTING = "review_request_scenes";

    private readonly RemoteSettingsStorage storage = new RemoteSettingsStorage();

    #region PingableStateBehaviour
    /// <summary>
    /// public accessible identifiablestatetype
    /// </summary>
    /// <value>Behaviour Type</value>
    public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.Isolated;

    /// <summary>
    /// Pings this instance.
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="parameter">type: Int parameter</param>
    /// <param name="animationDelay">animation delay</param>
    /// <param name="index">index</param>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Non-Int parameters are logged and dropped before the base ping handling runs.
        if (parameter.parameterType != PingParameterType.Int)
        {
            LogWrongTypeError(parameter);
            return;
        }

        base.Ping(sender, parameter, animationDelay, index);
    }

    /// <summary>
    /// Appears the pinged.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="parameter"></param>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // Same type guard as Ping; the Int value itself is never read.
        if (parameter.parameterType != PingParameterType.Int)
        {
            LogWrongTypeError(parameter);
            return;
        }

        GetReview();
    }

    private void GetReview()
    {
        // Only a missing key falls back. A present but empty value is kept and leads to no scenes
        // below.
        if (!storage.TryGetString(REMOTE_SETTING, out string sceneString))
        {
            sceneString = FALLBACK_SCENES;
        }

        // RemoveEmptyEntries drops blanks, so "a;;b;" gives ["a","b"]. Entries are not trimmed, so
        // in "a; b" the second entry " b" does not match "b".
        string[] scenes = sceneString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        SceneMapping current = SceneManager.CurrentSceneMapping;

        if (scenes.Length == 0)
            return;

        foreach (var scene in scenes)
        {
            // Case-insensitive. The first match returns, so duplicate entries still lead to at
            // most one call.
            if (current.Name.Equals(scene, StringComparison.InvariantCultureIgnoreCase))
            {
                ShowReview();
                return;
            }
        }
    }

    private void ShowReview()
    {
    }

    /// <summary>
    /// Sets the state.
    /// </summary>
    /// <param name="reader">The reader</param>
    public override void SetState(IReader reader)
    {
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <param name="writer">The writer</param>
    public override void GetState(IWriter writer)
    {
    }
    #endregion
}
