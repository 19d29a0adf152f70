/*
 * Turns Unity objects, game objects, materials and textures into one-byte signed ids for State
 * writers, and turns those ids back into references for readers. Each lookup tries a shared global
 * reference asset loaded from Resources first. Only objects and game objects then fall back to the
 * serialized arrays of a per-scene manager, where an id is the array index plus one. One manager
 * per scene is kept in a static dictionary keyed by scene; a manager is added when its own Start
 * registers it, or lazily when a lookup finds or creates one. Id 0 is written for every failed
 * lookup and refused on every read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using State = ZaldeLix.State;
using UnityEngine.SceneManagement;
using Reference = ZaldeLix.Reference;

namespace ZaldeLix.LegacyManagers
{
    public class ReferenceManager : MonoBehaviour
    {
        /// <summary>
        /// Resources path of the global table; when nothing loads from it, the GlobalReferences
        /// property falls back to an instance created at runtime.
        /// </summary>
        public const string GLOBAL_REFERENCES_RESOURCES_PATH = "Reference/Global";

        private const string OBJECTS_NULL_ERROR = "objects is null";
        private const string GAME_OBJECTS_NULL_ERROR = "gameobjects is null";
        /// <summary>
        /// {0} receives the kind name constant and {1} either the object's name or the numeric id,
        /// depending on the caller.
        /// </summary>
        private const string NOT_FOUND_ERROR_FORMAT = "{0}: '{1}' was not found";
        private const string ARGUMENT_NULL_ERROR_FORMAT = "argument '{0}' may not be null";
        private const string CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT = "can not get {0} with id: 0";
        private const string CAN_NOT_GET_LOCAL_WITH_ID_ERROR_FORMAT = "can not get local {0} with id: {1}";

        private const string OBJECT_NAME = "object";
        private const string GAME_OBJECT_NAME = "game object";
        private const string MATERIAL_NAME = "material";
        private const string TEXTURE_NAME = "texture";

        /// <summary>
        /// Cached global table, filled on the first access to the GlobalReferences property.
        /// </summary>
        private static Reference.GlobalReferences globalReferences = null;
        /// <summary>
        /// Managers keyed by scene. It stays null until the Instances property first creates it,
        /// and HasInstance treats null as having no entry.
        /// </summary>
        private static Dictionary<Scene, ReferenceManager> instances = null;

        /// <summary>
        /// Scene-local game objects; an entry's id is its index plus one, so reordering this array
        /// changes what already written ids resolve to.
        /// </summary>
        [SerializeField] private GameObject[] gameObjects = null;
        /// <summary>
        /// Scene-local objects, numbered the same way as gameObjects but in their own id space,
        /// because reads choose the array by the requested type.
        /// </summary>
        [SerializeField] private UnityEngine.Object[] objects = null;

        /// <summary>
        /// Tries the global table first and falls back to the manager of the active scene, not the
        /// object's own scene. Returns 0 for null input or when neither source knows the object.
        /// </summary>
        private static sbyte GetId(UnityEngine.Object obj)
        {
            if (obj == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, nameof(obj));
                return 0;
            }
            var id = (sbyte)0;
            if (!GlobalReferences.TryGetId(obj, out id))
            {
                id = GetLocalId(obj);
            }
            return id;
        }

        private static sbyte GetLocalId(UnityEngine.Object obj)
        {
            var instance = GetInstance(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            if (instance != null)
            {
                return instance.GetLocalIdInternal(obj);
            }
            return 0;
        }

        private static sbyte GetId(GameObject gameObject)
        {
            if (gameObject == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, nameof(gameObject));
                return 0;
            }
            var id = (sbyte)0;
            // Global ids take precedence; the scene arrays are searched only when the global table
            // does not contain the game object.
            if (!GlobalReferences.TryGetId(gameObject, out id))
            {
                id = GetLocalId(gameObject);
            }
            return id;
        }

        private static sbyte GetLocalId(GameObject gameObject)
        {
            // The game object's own scene picks the manager, so an object in an additively loaded
            // scene gets its id from that scene's array.
            var instance = GetInstance(gameObject);
            if (instance != null)
            {
                return instance.GetLocalIdInternal(gameObject);
            }
            return 0;
        }

        /// <summary>
        /// Materials and textures have no scene fallback. Anything missing from the global table is
        /// logged with the global asset as the log context and yields 0.
        /// </summary>
        private static sbyte GetId(UnityEngine.Material material)
        {
            if (material == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, MATERIAL_NAME);
                return 0;
            }
            var id = (sbyte)0;
            if (!GlobalReferences.TryGetId(material, out id))
            {
                Debug.LogErrorFormat(GlobalReferences, NOT_FOUND_ERROR_FORMAT, MATERIAL_NAME, material.name);
                return 0;
            }
            return id;
        }

        private static sbyte GetId(UnityEngine.Texture texture)
        {
            if (texture == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, TEXTURE_NAME);
                return 0;
            }
            var id = (sbyte)0;
            if (!GlobalReferences.TryGetId(texture, out id))
            {
                Debug.LogErrorFormat(GlobalReferences, NOT_FOUND_ERROR_FORMAT, TEXTURE_NAME, texture.name);
                return 0;
            }
            return id;
        }

        /// <summary>
        /// The Component and GameObject overloads only derive a scene from their context and then
        /// share the scene-based lookup.
        /// </summary>
        private static UnityEngine.Object GetObject(sbyte id, Component context)
        {
            if (context == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, nameof(context));
                return null;
            }
            return GetObject(id, context.gameObject.scene);
        }

        private static UnityEngine.Object GetObject(sbyte id, GameObject context)
        {
            if (context == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, nameof(context));
                return null;
            }
            return GetObject(id, context.scene);
        }

        /// <summary>
        /// Id 0 is rejected because writers emit it on failure. If the global table resolves the
        /// id, that result is returned; otherwise the id is treated as an index into the given
        /// scene manager's objects array.
        /// </summary>
        private static UnityEngine.Object GetObject(sbyte id, Scene scene)
        {
            if (id == 0)
            {
                Debug.LogErrorFormat(CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT, OBJECT_NAME);
                return null;
            }
            var obj = (UnityEngine.Object)null;
            if (!GlobalReferences.TryGet(id, out obj))
            {
                return GetLocalObject(id, scene);
            }
            return obj;
        }

        private static UnityEngine.Object GetLocalObject(sbyte id, Scene scene)
        {
            var instance = GetInstance(scene);
            if (instance != null)
            {
                return instance.GetLocalObjectInternal(id);
            }
            return null;
        }

        private static GameObject GetGameObject(sbyte id, Component context)
        {
            if (context == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, nameof(context));
                return null;
            }
            return GetGameObject(id, context.gameObject.scene);
        }

        private static GameObject GetGameObject(sbyte id, GameObject context)
        {
            if (context == null)
            {
                Debug.LogErrorFormat(ARGUMENT_NULL_ERROR_FORMAT, nameof(context));
                return null;
            }
            return GetGameObject(id, context.scene);
        }

        /// <summary>
        /// Mirrors the object lookup but reads the game object array. For example, id 3 with no
        /// global match returns gameObjects[2] of that scene's manager.
        /// </summary>
        private static GameObject GetGameObject(sbyte id, Scene scene)
        {
            if (id == 0)
            {
                Debug.LogErrorFormat(CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT, GAME_OBJECT_NAME);
                return null;
            }
            var gameObject = (GameObject)null;
            if (!GlobalReferences.TryGet(id, out gameObject))
            {
                return GetLocalGameObject(id, scene);
            }
            return gameObject;
        }

        private static GameObject GetLocalGameObject(sbyte id, Scene scene)
        {
            var instance = GetInstance(scene);
            if (instance != null)
            {
                return instance.GetLocalGameObjectInternal(id);
            }
            return null;
        }

        /// <summary>
        /// Global-only counterpart of GetId(Material); an unknown id is logged and returns null.
        /// </summary>
        private static UnityEngine.Material GetMaterial(sbyte id)
        {
            if (id == 0)
            {
                Debug.LogErrorFormat(CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT, MATERIAL_NAME);
                return null;
            }
            var material = (UnityEngine.Material)null;
            if (!GlobalReferences.TryGet(id, out material))
            {
                Debug.LogErrorFormat(NOT_FOUND_ERROR_FORMAT, MATERIAL_NAME, id);
                return null;
            }
            return material;
        }

        private static UnityEngine.Texture GetTexture(sbyte id)
        {
            if (id == 0)
            {
                Debug.LogErrorFormat(CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT, TEXTURE_NAME);
                return null;
            }
            var texture = (UnityEngine.Texture)null;
            if (!GlobalReferences.TryGet(id, out texture))
            {
                Debug.LogErrorFormat(NOT_FOUND_ERROR_FORMAT, TEXTURE_NAME, id);
                return null;
            }
            return texture;
        }

        public static ReferenceManager GetInstance(Component sender)
        {
            if (sender == null)
            {
                Debug.LogErrorFormat("sender may not be null");
                return null;
            }
            return GetInstance(sender.gameObject);
        }

        public static ReferenceManager GetInstance(GameObject sender)
        {
            if (sender == null)
            {
                Debug.LogErrorFormat("sender may not be null");
                return null;
            }
            return GetInstance(sender.scene);
        }

        /// <summary>
        /// EnsureExistence runs first, so the dictionary indexer finds an entry instead of throwing
        /// KeyNotFoundException.
        /// </summary>
        public static ReferenceManager GetInstance(Scene scene)
        {
            EnsureExistence(scene);
            return instances[scene];
        }

        private static Dictionary<Scene, ReferenceManager> Instances
        {
            get
            {
                if (instances == null)
                {
                    instances = new Dictionary<Scene, ReferenceManager>();
                }
                return instances;
            }
        }

        private static Reference.GlobalReferences GlobalReferences
        {
            get
            {
                // Uses Unity's overloaded null check, so a destroyed asset is loaded again on the
                // next access.
                if (globalReferences == null)
                {
                    globalReferences = Resources.Load<Reference.GlobalReferences>(GLOBAL_REFERENCES_RESOURCES_PATH);
                    if (globalReferences == null)
                    {
                        // This fallback means later lookups run against an instance created at
                        // runtime rather than a null reference when the asset is absent from
                        // Resources.
                        globalReferences = ScriptableObject.CreateInstance<Reference.GlobalReferences>();
                    }
                }
                return globalReferences;
            }
        }

        private static bool HasInstance(Scene scene)
        {
            var instance = (ReferenceManager)null;
            // Reads the raw field so a query does not create the dictionary. The instance != null
            // check uses Unity's null semantics, so a destroyed manager counts as missing and
            // triggers a new search.
            return instances != null && instances.TryGetValue(scene, out instance) && instance != null;
        }

        private static void EnsureExistence(Scene scene)
        {
            if (HasInstance(scene))
            {
                return;
            }

            // Searches the scene for managers that are not yet registered, for example before
            // their Start has run. The first result is used, and any others destroy themselves in
            // their own Start because a different manager is already registered.
            var instances = GameObjectUtility.FindComponentsInScene<ReferenceManager>(scene);
            var instance = (ReferenceManager)null;
            if (instances == null || instances.Length < 1)
            {
                var type = typeof(ReferenceManager);
                // Creates a manager when the scene has none. It carries no serialized entries, so
                // local lookups through it log errors and fail.
                instance = new GameObject(type.Name, type).GetComponent<ReferenceManager>();
            }
            else
            {
                instance = instances[0];
            }
            Instances[scene] = instance;
            // Both discovery paths end in Initialize, which reparents the manager under
            // ManagerRoot.SceneRoot.
            instance.Initialize();
        }

        private void Initialize()
        {
            transform.parent = ManagerRoot.SceneRoot;
        }

        /// <summary>
        /// Registers this manager when the scene has none yet. If a different one is already
        /// registered, this component destroys itself; it logs an error when it carries serialized
        /// references that will no longer be reachable, and only a warning otherwise.
        /// </summary>
        void Start()
        {
            var scene = gameObject.scene;
            if (!HasInstance(scene))
            {
                Instances[scene] = this;
                Initialize();
            }
            else if (GetInstance(scene) != this)
            {
                if ((gameObjects != null && gameObjects.Length > 0) || (objects != null && objects.Length > 0))
                {
                    Debug.LogError("Multiple Reference Managers in scene. This is CRITICAL!");
                }
                else
                {
                    Debug.LogWarning("Multiple Reference Managers in scene.");
                }
                Destroy(this);
            }
        }

        /// <summary>
        /// Linear search using Unity equality; a missing game object is logged with this manager as
        /// context and yields 0.
        /// </summary>
        private sbyte GetLocalIdInternal(GameObject gameObject)
        {
            if (gameObjects == null)
            {
                Debug.LogError(GAME_OBJECTS_NULL_ERROR, this);
                return 0;
            }
            var index = IndexOf(gameObjects, gameObject);
            if (index < 0)
            {
                Debug.LogErrorFormat(this, NOT_FOUND_ERROR_FORMAT, GAME_OBJECT_NAME, gameObject.name);
                return 0;
            }
            return IndexToId(index);
        }

        /// <summary>
        /// Returns the first match, so a duplicate entry always maps to its lowest index.
        /// </summary>
        private static int IndexOf(GameObject[] array, GameObject value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                if (array[i] == value)
                {
                    return i;
                }
            }
            return -1;
        }

        private sbyte GetLocalIdInternal(UnityEngine.Object obj)
        {
            if (objects == null)
            {
                Debug.LogError(OBJECTS_NULL_ERROR, this);
                return 0;
            }
            var index = IndexOf(objects, obj);
            if (index < 0)
            {
                Debug.LogErrorFormat(this, NOT_FOUND_ERROR_FORMAT, OBJECT_NAME, obj.name);
                return 0;
            }
            return IndexToId(index);
        }

        private static int IndexOf(UnityEngine.Object[] array, UnityEngine.Object value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                if (array[i] == value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Converts the id back to an index and bounds-checks it, so an id beyond this scene's
        /// array logs an error instead of throwing.
        /// </summary>
        private UnityEngine.Object GetLocalObjectInternal(sbyte id)
        {
            if (objects == null)
            {
                Debug.LogError(OBJECTS_NULL_ERROR, this);
                return null;
            }
            if (id == 0)
            {
                Debug.LogErrorFormat(this, CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT, OBJECT_NAME);
                return null;
            }
            var index = IdToIndex(id);
            if (index < 0 || index >= objects.Length)
            {
                Debug.LogErrorFormat(this, CAN_NOT_GET_LOCAL_WITH_ID_ERROR_FORMAT, OBJECT_NAME, id);
                return null;
            }
            return objects[index];
        }

        private GameObject GetLocalGameObjectInternal(sbyte id)
        {
            if (gameObjects == null)
            {
                Debug.LogError(GAME_OBJECTS_NULL_ERROR, this);
                return null;
            }
            if (id == 0)
            {
                Debug.LogErrorFormat(this, CAN_NOT_GET_WITH_ID_ZERO_ERROR_FORMAT, GAME_OBJECT_NAME);
                return null;
            }
            var index = IdToIndex(id);
            if (index < 0 || index >= gameObjects.Length)
            {
                Debug.LogErrorFormat(this, CAN_NOT_GET_LOCAL_WITH_ID_ERROR_FORMAT, GAME_OBJECT_NAME, id);
                return null;
            }
            return gameObjects[index];
        }

        /// <summary>
        /// Shifts by one so index 0 becomes id 1 and 0 stays free as the failure value. With the
        /// default unchecked conversion, indexes 0 to 126 give ids 1 to 127, while index 127 gives
        /// -128, which IdToIndex maps to -129 and the range check rejects.
        /// </summary>
        private static sbyte IndexToId(int index)
        {
            return (sbyte)(index + 1);
        }

        /// <summary>
        /// Widening to int before subtracting keeps id -128 from wrapping; any negative id produces
        /// a negative index.
        /// </summary>
        private static int IdToIndex(sbyte id)
        {
            return id - 1;
        }

        /// <summary>
        /// Each reference is stored as a single signed byte, and the matching read methods consume
        /// it with ReadSByte.
        /// </summary>
        public static void Write(State.IWriter writer, UnityEngine.Object unityObject)
        {
            writer.Write(GetId(unityObject));
        }

        /// <summary>
        /// This takes the game object path, so it resolves in the game object's own scene and
        /// not in the active scene.
        /// </summary>
        public static void Write(State.IWriter writer, GameObject gameObject)
        {
            writer.Write(GetId(gameObject));
        }

        /// <summary>
        /// This takes the material-only path, so a material that is not global is logged as not
        /// found and written as 0.
        /// </summary>
        public static void Write(State.IWriter writer, UnityEngine.Material material)
        {
            writer.Write(GetId(material));
        }

        /// <summary>
        /// Like the material overload, a texture missing from the global table is written as 0.
        /// </summary>
        public static void Write(State.IWriter writer, UnityEngine.Texture texture)
        {
            writer.Write(GetId(texture));
        }

        /// <summary>
        /// Reads one signed byte and resolves it in the context's scene; a Component or GameObject
        /// context only supplies that scene.
        /// </summary>
        public static UnityEngine.Object ReadObject(State.IReader reader, Component context)
        {
            return GetObject(reader.ReadSByte(), context);
        }

        public static UnityEngine.Object ReadObject(State.IReader reader, GameObject context)
        {
            return GetObject(reader.ReadSByte(), context);
        }

        public static UnityEngine.Object ReadObject(State.IReader reader, Scene scene)
        {
            return GetObject(reader.ReadSByte(), scene);
        }

        public static GameObject ReadGameObject(State.IReader reader, GameObject context)
        {
            return GetGameObject(reader.ReadSByte(), context);
        }

        public static GameObject ReadGameObject(State.IReader reader, Component context)
        {
            return GetGameObject(reader.ReadSByte(), context);
        }

        public static GameObject ReadGameObject(State.IReader reader, Scene scene)
        {
            return GetGameObject(reader.ReadSByte(), scene);
        }

        /// <summary>
        /// Material and texture reads take no context because they resolve only through the global
        /// table.
        /// </summary>
        public static UnityEngine.Material ReadMaterial(State.IReader reader)
        {
            return GetMaterial(reader.ReadSByte());
        }

        public static UnityEngine.Texture ReadTexture(State.IReader reader)
        {
            return GetTexture(reader.ReadSByte());
        }

    }
}
