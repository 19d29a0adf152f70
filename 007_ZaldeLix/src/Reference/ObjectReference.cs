/*
 * Carries one Unity object of a known kind between PlayScript and MonoBehaviours. Each
 * single-value constructor fills one slot and sets Type to match, or to UnknownObject when given
 * null; the other slots stay null. Readers check Type first and then read the matching property.
 */
namespace ZaldeLix.Reference
{
    using UnityEngine;

    /// <summary>
    /// Wrapper class for passing common Unity Objects beetween PlayScript and monobehaviours
    /// </summary>
    public class ObjectReference : IReference
    {
        /// <summary>
        /// Set only by the Object constructor or the full constructor; the typed constructors leave
        /// it null.
        /// </summary>
        private Object objectvalue;
        private GameObject gameObjectValue;
        private Material materialValue;
        private Texture textureValue;
        /// <summary>
        /// Tells which value slot is filled. A null argument to a typed constructor yields
        /// UnknownObject with every slot null.
        /// </summary>
        private ReferenceType type;


        /// <summary>
        /// Non-null only when the reference was built from a GameObject or through the full
        /// constructor.
        /// </summary>
        public GameObject GameObjectValue {
            get {
                return gameObjectValue;
            }
        }

        public Material MaterialValue {
            get {
                return materialValue;
            }
        }

        /// <summary>
        /// Holds the value from the UnityEngine.Object constructor; a GameObject, Material or
        /// Texture passed to its own constructor is not copied here.
        /// </summary>
        public Object ObjectValue {
            get {
                return objectvalue;
            }
        }

        public Texture TextureValue {
            get {
                return textureValue;
            }
        }

        /// <summary>
        /// Compare this before reading a value property, since the unused slots are null.
        /// </summary>
        public ReferenceType Type {
            get {
                return type;
            }
        }

        /// <summary>
        /// Constructor for Object Type
        /// </summary>
        public ObjectReference(Object objectvalue)
            : this(objectvalue: objectvalue,
                  gameObjectValue: null,
                  materialValue: null,
                  textureValue: null,
                  type: objectvalue != null ? ReferenceType.Object : ReferenceType.UnknownObject)
        {
        }

        /// <summary>
        /// Constructor for Gameobject Types
        /// </summary>
        public ObjectReference(GameObject gameObjectValue)
            : this(objectvalue: null,
                  gameObjectValue: gameObjectValue,
                  materialValue: null,
                  textureValue: null,
                  type: gameObjectValue != null ? ReferenceType.GameObject : ReferenceType.UnknownObject)
        {
        }

        /// <summary>
        /// Constructor for Material Type
        /// </summary>
        public ObjectReference(Material materialValue)
            : this(objectvalue: null,
                  gameObjectValue: null,
                  materialValue: materialValue,
                  textureValue: null,
                  type: materialValue != null ? ReferenceType.Material : ReferenceType.UnknownObject)
        {
        }

        /// <summary>
        /// Constructor for Texture Type
        /// </summary>
        public ObjectReference(Texture textureValue)
            : this(objectvalue: null,
                  gameObjectValue: null,
                  materialValue: null,
                  textureValue: textureValue,
                  type: textureValue != null ? ReferenceType.Texture : ReferenceType.UnknownObject)
        {
        }

        /// <summary>
        /// Stores the arguments as given without checking that Type agrees with the filled slot;
        /// the typed constructors route through here with consistent values.
        /// </summary>
        public ObjectReference(Object objectvalue, GameObject gameObjectValue, Material materialValue, Texture textureValue, ReferenceType type)
        {
            this.objectvalue = objectvalue;
            this.gameObjectValue = gameObjectValue;
            this.materialValue = materialValue;
            this.textureValue = textureValue;
            this.type = type;
        }
    }
}
