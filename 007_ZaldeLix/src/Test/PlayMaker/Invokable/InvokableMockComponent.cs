/*
 * A Unity component that holds one serialized value for each of several Unity types and exposes
 * every value through a property tagged with InvokableVariable. It also has one tagged method that
 * raises a flag when called. Each attribute carries an access mode and a name equal to its
 * property's name. All getters and setters are public whatever the mode, so the mode exists only
 * as metadata on the attribute. Reading InvokeMethodResult after a call shows whether the method
 * tagged DoStuff ran.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

namespace ZaldeLix.Test.PlayMaker.Invokable
{
    [Serializable]
    public class InvokableMockComponent : MonoBehaviour
    {
        /// <summary>
        /// The backing fields are private but marked SerializeField, so Unity stores them and shows
        /// them in the inspector; most types have a read-tagged and a write-tagged slot.
        /// </summary>
        [SerializeField]
        private bool readBool;

        [SerializeField]
        private bool writeBool;

        /// <summary>
        /// readWriteBool is the only field behind a property tagged ReadWrite.
        /// </summary>
        [SerializeField]
        private bool readWriteBool;

        [SerializeField]
        private int readInt;

        [SerializeField]
        private int writeInt;

        [SerializeField]
        private Color readColor;

        [SerializeField]
        private Color writeColor;

        [SerializeField]
        private float readFloat;

        [SerializeField]
        private float writeFloat;

        [SerializeField]
        private GameObject readGameObject;

        [SerializeField]
        private GameObject writeGameObject;

        [SerializeField]
        private Material readMaterial;

        [SerializeField]
        private Material writeMaterial;

        /// <summary>
        /// UnityEngine.Object is written out in full because System is also imported, and a plain
        /// Object would be ambiguous with System.Object.
        /// </summary>
        [SerializeField]
        private UnityEngine.Object readObject;

        [SerializeField]
        private UnityEngine.Object writeObject;

        [SerializeField]
        private Quaternion readQuaternion;

        [SerializeField]
        private Quaternion writeQuaternion;

        [SerializeField]
        private Rect readRect;

        [SerializeField]
        private Rect writeRect;

        [SerializeField]
        private string readString;

        [SerializeField]
        private string writeString;

        [SerializeField]
        private Texture readTexture;

        [SerializeField]
        private Texture writeTexture;

        [SerializeField]
        private Vector2 readVector2;

        [SerializeField]
        private Vector2 writeVector2;

        [SerializeField]
        private Vector3 readVector3;

        [SerializeField]
        private Vector3 writeVector3;

        /// <summary>
        /// Each property only reads and writes its field; the VariableAccess value in the attribute
        /// does not restrict either C# accessor.
        /// </summary>
        [InvokableVariable(VariableAccess.Read, "ReadBool")]
        public bool ReadBool { get { return readBool; } set { readBool = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteBool")]
        public bool WriteBool { get { return writeBool; } set { writeBool = value; } }

        /// <summary>
        /// The bool type is the only one with all three access modes, which makes it the case that
        /// covers ReadWrite.
        /// </summary>
        [InvokableVariable(VariableAccess.ReadWrite, "ReadWriteBool")]
        public bool ReadWriteBool { get { return readWriteBool; } set { readWriteBool = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadInt")]
        public int ReadInt { get { return readInt; } set { readInt = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteInt")]
        public int WriteInt { get { return writeInt; } set { writeInt = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadColor")]
        public Color ReadColor { get { return readColor; } set { readColor = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteColor")]
        public Color WriteColor { get { return writeColor; } set { writeColor = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadFloat")]
        public float ReadFloat { get { return readFloat; } set { readFloat = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteFloat")]
        public float WriteFloat { get { return writeFloat; } set { writeFloat = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadGameObject")]
        public GameObject ReadGameObject { get { return readGameObject; } set { readGameObject = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteGameObject")]
        public GameObject WriteGameObject { get { return writeGameObject; } set { writeGameObject = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadMaterial")]
        public Material ReadMaterial { get { return readMaterial; } set { readMaterial = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteMaterial")]
        public Material WriteMaterial { get { return writeMaterial; } set { writeMaterial = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadObject")]
        public UnityEngine.Object ReadObject { get { return readObject; } set { readObject = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteObject")]
        public UnityEngine.Object WriteObject { get { return writeObject; } set { writeObject = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadQuaternion")]
        public Quaternion ReadQuaternion { get { return readQuaternion; } set { readQuaternion = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteQuaternion")]
        public Quaternion WriteQuaternion { get { return writeQuaternion; } set { writeQuaternion = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadRect")]
        public Rect ReadRect { get { return readRect; } set { readRect = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteRect")]
        public Rect WriteRect { get { return writeRect; } set { writeRect = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadString")]
        public string ReadString { get { return readString; } set { readString = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteString")]
        public string WriteString { get { return writeString; } set { writeString = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadTexture")]
        public Texture ReadTexture { get { return readTexture; } set { readTexture = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteTexture")]
        public Texture WriteTexture { get { return writeTexture; } set { writeTexture = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadVector2")]
        public Vector2 ReadVector2 { get { return readVector2; } set { readVector2 = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteVector2")]
        public Vector2 WriteVector2 { get { return writeVector2; } set { writeVector2 = value; } }

        [InvokableVariable(VariableAccess.Read, "ReadVector3")]
        public Vector3 ReadVector3 { get { return readVector3; } set { readVector3 = value; } }

        [InvokableVariable(VariableAccess.Write, "WriteVector3")]
        public Vector3 WriteVector3 { get { return writeVector3; } set { writeVector3 = value; } }

        /// <summary>
        /// Not marked SerializeField, so Unity neither saves nor shows it, and it starts false on
        /// every new instance.
        /// </summary>
        private bool invokeMethodResult;

        /// <summary>
        /// Public but carries no InvokableVariable attribute; it is the observable result of
        /// FooBar.
        /// </summary>
        public bool InvokeMethodResult { get { return invokeMethodResult; } set { invokeMethodResult = value; } }

        /// <summary>
        /// The attribute registers the name DoStuff while the C# method is named FooBar, so the two
        /// names differ.
        /// </summary>
        [InvokableMethod("DoStuff")]
        public void FooBar()
        {
            // Sets the flag through the property; calling the method again leaves it true, and
            // nothing in this class resets it.
            InvokeMethodResult = true;
        }
    }
}
