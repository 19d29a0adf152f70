/*
 * Adds nothing on top of SocialAchievements: ConnectUser passes the callback unchanged to the base
 * implementation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;


namespace Achievements.Platforms
{
    public class IosAchievements : SocialAchievements
    {
        public override void ConnectUser(Action<List<Achievement>> platformData)
        {
            base.ConnectUser(platformData);
        }
    }
}
