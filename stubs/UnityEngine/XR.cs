// Stand-in for the UnityEngine.XR namespace (Unity engine: VR/AR): 014 imports it and uses nothing from it.
// An empty namespace is not seen from another assembly, so it holds one internal marker type.
namespace UnityEngine.XR { internal static class NamespaceMarker { } }
