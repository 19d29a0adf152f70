// Stand-in for the UnityEngine.XR namespace (Unity engine: VR/AR): 014 imports it and uses nothing from it.
namespace UnityEngine.XR { }
