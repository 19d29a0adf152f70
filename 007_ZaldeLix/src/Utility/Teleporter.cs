/*
 * Moves objects to the point where a ray from a camera through a screen position first hits a
 * collider. Each target is resolved by type. A GameObject, or a MonoBehaviour through its
 * GameObject, gets its DebugTeleportable offset added and is warped by its NavMeshAgent in play
 * mode; otherwise its transform is moved. With normals enabled, a moved transform's up axis is
 * aligned with the surface normal.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace ZaldeLix.Utility
{
    public static class Teleporter
    {
        static Vector2 lastMousePosition;

        public static void DebugTeleportablesToMouse()
        {
            // When the scene-view attempt reports false, the main camera and the current mouse
            // position are used instead.
            if (!TeleportToMouseSceneView(false, DebugTeleportables))
            {
                Teleport(false, Camera.main, Input.mousePosition, DebugTeleportables);
            }
        }

        public static void DebugTeleportablesToMouseWithNormals()
        {
            if (!TeleportToMouseSceneView(true, DebugTeleportables))
            {
                Teleport(true, Camera.main, Input.mousePosition, DebugTeleportables);
            }
        }

        public static bool TeleportToMouse(params Object[] toTeleport)
        {
            if (toTeleport == null)
            {
                return false;
            }

            return Teleport(false, Camera.main, Input.mousePosition, toTeleport);
        }

        public static void Teleport(bool useNormals, Vector2 position, params Object[] toTeleport)
        {
            Teleport(useNormals, Camera.main, position, toTeleport);
        }

        public static bool Teleport(bool useNormals, Camera camera, Vector2 position, params Object[] toTeleport)
        {
            if (camera == null)
            {
                return false;
            }

            // Screen points outside the camera's pixel rectangle are rejected, as are a null
            // target list and a ray that hits nothing.
            Rect rect = new Rect(0, 0, camera.pixelWidth, camera.pixelHeight);

            Ray ray = camera.ScreenPointToRay(position);

            if (!rect.Contains(position) ||
                toTeleport == null ||
                !Physics.Raycast(ray, out RaycastHit hit))
            {
                return false;
            }

            bool wasSet = false;
            // A null normal leaves each target's rotation unchanged.
            Vector3? normal = useNormals ? (Vector3?)hit.normal : null;

            foreach (Object target in toTeleport)
            {
                if (target == null)
                {
                    continue;
                }

                // With |= every target is processed even after one succeeds; the result is true if
                // any target moved.
                wasSet |= SetPosition(target, hit.point, normal);
            }

            return wasSet;
        }

        static bool SetPosition(Object toTeleport, Vector3 position, Vector3? normal)
        {
            // The first cast that matches handles the target. A bare Transform or NavMeshAgent
            // skips the DebugTeleportable offset, which is applied only on the GameObject path.
            return
                SetPosition(toTeleport as GameObject, position, normal) ||
                SetPosition(toTeleport as Transform, position, normal) ||
                SetPosition(toTeleport as MonoBehaviour, position, normal) ||
                SetPosition(toTeleport as NavMeshAgent, position, normal);
        }

        static bool SetPosition(GameObject toTeleport, Vector3 position, Vector3? normal)
        {
            if (toTeleport == null)
            {
                return false;
            }

            // The pattern match tests plain reference null, so the second check applies Unity's
            // own null test to a destroyed component.
            if (toTeleport.GetComponent<DebugTeleportable>() is DebugTeleportable teleportable && teleportable != null)
            {
                position += teleportable.Offset;
            }

            // In play mode an agent warp is tried first, and when one exists the transform is not
            // set, so the normal is ignored. In edit mode only the transform moves.
            if (Application.isPlaying)
            {
                return
                    SetPosition(toTeleport.GetComponent<NavMeshAgent>(), position, normal) ||
                    SetPosition(toTeleport.transform, position, normal);
            }
            else
            {
                return SetPosition(toTeleport.transform, position, normal);
            }
        }

        static bool SetPosition(MonoBehaviour toTeleport, Vector3 position, Vector3? normal)
        {
            if (toTeleport == null)
            {
                return false;
            }

            // Returns true whatever the GameObject path reports.
            SetPosition(toTeleport.gameObject, position, normal);
            return true;
        }

        static bool SetPosition(NavMeshAgent toTeleport, Vector3 position, Vector3? normal)
        {
            if (toTeleport == null)
            {
                return false;
            }

            // Warp moves the agent directly to the position rather than along a path.
            toTeleport.Warp(position);
            return true;
        }

        static bool SetPosition(Transform toTeleport, Vector3 position, Vector3? normal)
        {
            if (toTeleport == null)
            {
                return false;
            }

            toTeleport.position = position;
            if (normal != null)
            {
                toTeleport.up = normal.Value;
            }
            return true;
        }

        static bool TeleportToMouseSceneView(bool rotate = false, params Object[] toTeleport)
        {
            return false;
        }

        static Object[] DebugTeleportables
        {
            get
            {
                // Keeps only teleportables whose flags include the current mode; for example, an
                // object set to EditMode has (2 & 1) == 0 in play mode and is skipped.
                DebugTeleportable[] allTeleportables = Object.FindObjectsOfType(typeof(DebugTeleportable)) as DebugTeleportable[];
                var mode = Application.isPlaying ? DebugTeleportable.ActiveModes.PlayMode : DebugTeleportable.ActiveModes.EditMode;
                return allTeleportables.Where(o => (o.Modes & mode) != 0).ToArray();
            }
        }
    }
}
