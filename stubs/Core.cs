// A plain stand-in for the Unity engine, not the engine itself: objects, components and the
// transform hierarchy, with only the members that the game's scripts and the start call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{

    public class Object
    {

        public string name;


        /// <summary>
        /// Copies the whole tree with its components and their public fields; the copy stands at
        /// the original's local pose as a root, and wakes at once when it is active.
        /// </summary>
        public static GameObject Instantiate(GameObject theOriginal)
        {

            GameObject theCopy = theOriginal.CopyTree(null);
            theCopy.name = theOriginal.name + "(Clone)";
            EngineLoop.Wake(theCopy);
            return theCopy;

        }

    }


    public class GameObject : Object
    {

        internal static List<GameObject> itsScene = new List<GameObject>();
        internal List<Component> itsComponents = new List<Component>();
        private bool isActive = true;


        public GameObject(string theName)
        {

            name = theName;
            transform = AddComponent<Transform>();
            itsScene.Add(this);

        }


        public Transform transform { get; }

        public bool activeSelf => isActive;

        public bool activeInHierarchy => isActive && (null == transform.parent || transform.parent.gameObject.activeInHierarchy);


        public T AddComponent<T>() where T : Component, new()
        {

            T theComponent = new T();
            theComponent.itsGameObject = this;
            itsComponents.Add(theComponent);
            return theComponent;

        }


        public T GetComponent<T>()
        {

            foreach (Component theComponent in itsComponents) if (theComponent is T theFound) return theFound;
            return default;

        }


        /// <summary>
        /// Turning an object on wakes what in it never woke; turning it off stops the coroutines
        /// of every behaviour that it hides.
        /// </summary>
        public void SetActive(bool theValue)
        {

            isActive = theValue;
            if (theValue) EngineLoop.Wake(this); else EngineLoop.StopHidden();

        }


        internal GameObject CopyTree(Transform theParent)
        {

            GameObject theCopy = new GameObject(name);
            theCopy.isActive = isActive;
            theCopy.transform.parent = theParent;
            theCopy.transform.localPosition = transform.localPosition;
            theCopy.transform.localEulerAngles = transform.localEulerAngles;

            foreach (Component theComponent in itsComponents)
            {

                if (theComponent is Transform) continue;

                Component theNew = (Component)Activator.CreateInstance(theComponent.GetType());
                theNew.itsGameObject = theCopy;
                foreach (FieldInfo theField in theComponent.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    theField.SetValue(theNew, theField.GetValue(theComponent));
                }
                theCopy.itsComponents.Add(theNew);

            }

            foreach (Transform theChild in transform.itsChildren) theChild.gameObject.CopyTree(theCopy.transform);

            return theCopy;

        }

    }


    public class Component : Object
    {

        internal GameObject itsGameObject;

        public GameObject gameObject => itsGameObject;

        public Transform transform => itsGameObject.transform;

        public T GetComponent<T>() { return itsGameObject.GetComponent<T>(); }

    }


    public class Behaviour : Component
    {

        public bool enabled = true;

    }


    public class MonoBehaviour : Behaviour
    {

        internal bool isAwake;
        internal bool isStarted;


        /// <summary>
        /// Runs the named method of this behaviour as a coroutine, with theValue as its one
        /// argument where it takes one; it runs at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(string theName, object theValue = null)
        {

            MethodInfo theMethod = GetType().GetMethod(theName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object[] theArgs = (0 == theMethod.GetParameters().Length) ? null : new object[] { theValue };
            return EngineLoop.Start(this, theName, (System.Collections.IEnumerator)theMethod.Invoke(this, theArgs));

        }


        public void StopCoroutine(string theName) { EngineLoop.Stop(this, theName); }

        public static void print(object theMessage) { Console.WriteLine(theMessage); }

    }


    /// <summary>
    /// Position and a rotation about z only, which is all that a 2D board turns by.
    /// </summary>
    public class Transform : Component
    {

        internal List<Transform> itsChildren = new List<Transform>();
        private Transform itsParent;
        private Vector3 itsPosition;
        private float itsAngle;


        public Vector3 localPosition { get => itsPosition; set => itsPosition = value; }

        public Vector3 localEulerAngles { get => new Vector3(0, 0, Mathf.Repeat(itsAngle, 360)); set => itsAngle = value.z; }

        public Vector3 eulerAngles => new Vector3(0, 0, Mathf.Repeat(WorldAngle(), 360));

        public Quaternion rotation { set => itsAngle = value.itsAngle - ParentAngle(); }


        public Vector3 position
        {
            get => (null == itsParent) ? itsPosition : itsParent.position + Turn(itsPosition, itsParent.WorldAngle());
            set => itsPosition = (null == itsParent) ? value : Turn(value - itsParent.position, -itsParent.WorldAngle());
        }


        /// <summary>
        /// A new parent keeps the world pose, as in Unity.
        /// </summary>
        public Transform parent
        {
            get => itsParent;
            set
            {
                Vector3 thePosition = position;
                float theAngle = WorldAngle();
                itsParent?.itsChildren.Remove(this);
                itsParent = value;
                itsParent?.itsChildren.Add(this);
                position = thePosition;
                itsAngle = theAngle - ParentAngle();
            }
        }


        public Transform Find(string theName) { return itsChildren.Find(theChild => theChild.gameObject.name == theName); }

        public Transform GetChild(int theIndex) { return itsChildren[theIndex]; }

        public int childCount => itsChildren.Count;

        public void Translate(Vector3 theTranslation) { position += Turn(theTranslation, WorldAngle()); }

        public void Rotate(Vector3 theEulers) { itsAngle += theEulers.z; }


        private float ParentAngle() { return (null == itsParent) ? 0 : itsParent.WorldAngle(); }

        private float WorldAngle() { return itsAngle + ParentAngle(); }


        private static Vector3 Turn(Vector3 theVector, float theDegrees)
        {

            double theRadians = theDegrees * Math.PI / 180;
            float theCos = (float)Math.Cos(theRadians);
            float theSin = (float)Math.Sin(theRadians);
            return new Vector3(theVector.x * theCos - theVector.y * theSin, theVector.x * theSin + theVector.y * theCos, theVector.z);

        }

    }

}
