/*
 * ReferenceType names the kind of referenced asset, and IReference exposes it alongside typed
 * getters for Texture, Material, GameObject and plain Object.
 */
using UnityEngine;

namespace ZaldeLix.Reference
{
    public enum ReferenceType
    {
        None,
        Texture,
        Material,
        GameObject,
        Object,
        UnknownObject,
    }

    public interface IReference
    {
        ReferenceType Type { get; }
        Texture TextureValue { get; }
        Material MaterialValue { get; }
        GameObject GameObjectValue { get; }
        UnityEngine.Object ObjectValue { get; }
    }
}
