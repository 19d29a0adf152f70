/*
 * Pooled item exposing its UnityEngine.Object and an OnRelease hook.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ZaldeLix.Managers.ObjectPool
{
    public interface IPoolable
    {
        UnityEngine.Object Self { get; }
        void OnRelease();
    }
}
