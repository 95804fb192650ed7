// A plain stand-in for the Unity engine, not the engine itself: the frame loop that the host
// program runs, with Awake, Start, Update, coroutines, mouse enter and exit messages, and a
// SynchronizationContext that runs on the main thread what a worker thread posts.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{

    public class Coroutine
    {

        internal MonoBehaviour itsOwner;
        internal string itsName;
        internal Stack<IEnumerator> itsStack = new Stack<IEnumerator>();
        internal float itsResumeTime;
        internal int itsFrame;
        internal bool isStopped;

    }


    public class WaitForSeconds
    {

        internal float itsSeconds;

        public WaitForSeconds(float theSeconds) { itsSeconds = theSeconds; }

    }


    /// <summary>
    /// Waits a frame at a time while the predicate holds; a coroutine runs it as a nested one.
    /// </summary>
    public class WaitWhile : IEnumerator
    {

        private Func<bool> itsPredicate;

        public WaitWhile(Func<bool> thePredicate) { itsPredicate = thePredicate; }

        public object Current => null;

        public bool MoveNext() { return itsPredicate(); }

        public void Reset() { }

    }


    /// <summary>
    /// The host's part: the start builds a scene, calls Load once, then Frame over and over.
    /// </summary>
    public static class EngineLoop
    {

        private static List<Coroutine> itsCoroutines = new List<Coroutine>();
        private static ConcurrentQueue<(SendOrPostCallback, object)> itsPosts = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private static Collider2D itsMouseOver;
        private static int itsFrame;

        public static bool isQuitting;


        /// <summary>
        /// Drops the last scene, so that a new one can be built.
        /// </summary>
        public static void Clear()
        {

            GameObject.itsScene.Clear();
            itsCoroutines.Clear();
            itsPosts.Clear();
            itsMouseOver = null;
            isQuitting = false;

        }


        public static void Load()
        {

            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            foreach (GameObject theObject in GameObject.itsScene.ToArray()) Wake(theObject);

        }


        public static void Frame()
        {

            itsFrame++;
            Time.Tick();

            Collider2D theOver = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (theOver != itsMouseOver)
            {
                if (null != itsMouseOver) Send(itsMouseOver.gameObject, "OnMouseExit");
                if (null != theOver) Send(theOver.gameObject, "OnMouseEnter");
                itsMouseOver = theOver;
            }

            List<MonoBehaviour> theBehaviours = new List<MonoBehaviour>();
            foreach (GameObject theObject in GameObject.itsScene.ToArray())
            {
                if (!theObject.activeInHierarchy) continue;
                foreach (Component theComponent in theObject.itsComponents)
                {
                    if (theComponent is MonoBehaviour theBehaviour && theBehaviour.enabled) theBehaviours.Add(theBehaviour);
                }
            }
            foreach (MonoBehaviour theBehaviour in theBehaviours)
            {
                if (!theBehaviour.isStarted) { theBehaviour.isStarted = true; Call(theBehaviour, "Start"); }
            }
            foreach (MonoBehaviour theBehaviour in theBehaviours) Call(theBehaviour, "Update");

            foreach (Coroutine theCoroutine in itsCoroutines.ToArray())
            {
                if (!theCoroutine.isStopped && theCoroutine.itsFrame != itsFrame && theCoroutine.itsResumeTime <= Time.time) Step(theCoroutine);
            }
            itsCoroutines.RemoveAll(theCoroutine => theCoroutine.isStopped);

            while (itsPosts.TryDequeue(out (SendOrPostCallback, object) thePost)) thePost.Item1(thePost.Item2);

            Input.EndFrame();

        }


        /// <summary>
        /// The coroutines still running, by name, each with whether it waits on a WaitForSeconds,
        /// so the host can tell when the game settles.
        /// </summary>
        public static List<(string, bool)> Running()
        {

            return itsCoroutines.FindAll(theCoroutine => !theCoroutine.isStopped).ConvertAll(theCoroutine => (theCoroutine.itsName, 0 < theCoroutine.itsResumeTime));

        }


        internal static void Wake(GameObject theObject)
        {

            if (!theObject.activeInHierarchy) return;
            foreach (Component theComponent in theObject.itsComponents.ToArray())
            {
                if (theComponent is MonoBehaviour theBehaviour && !theBehaviour.isAwake) { theBehaviour.isAwake = true; Call(theBehaviour, "Awake"); }
            }
            foreach (Transform theChild in theObject.transform.itsChildren.ToArray()) Wake(theChild.gameObject);

        }


        internal static Coroutine Start(MonoBehaviour theOwner, string theName, IEnumerator theRoutine)
        {

            Coroutine theCoroutine = new Coroutine { itsOwner = theOwner, itsName = theName };
            theCoroutine.itsStack.Push(theRoutine);
            itsCoroutines.Add(theCoroutine);
            Step(theCoroutine);
            return theCoroutine;

        }


        internal static void Stop(MonoBehaviour theOwner, string theName)
        {

            foreach (Coroutine theCoroutine in itsCoroutines) if (theCoroutine.itsOwner == theOwner && theCoroutine.itsName == theName) theCoroutine.isStopped = true;

        }


        internal static void StopHidden()
        {

            foreach (Coroutine theCoroutine in itsCoroutines) if (!theCoroutine.itsOwner.gameObject.activeInHierarchy) theCoroutine.isStopped = true;

        }


        /// <summary>
        /// Runs a coroutine up to its next wait; a yielded IEnumerator runs nested, and its parent
        /// goes on when it ends.
        /// </summary>
        private static void Step(Coroutine theCoroutine)
        {

            theCoroutine.itsFrame = itsFrame;
            theCoroutine.itsResumeTime = 0;
            while (!theCoroutine.isStopped)
            {
                IEnumerator theTop = theCoroutine.itsStack.Peek();
                if (!theTop.MoveNext())
                {
                    theCoroutine.itsStack.Pop();
                    theCoroutine.isStopped = (0 == theCoroutine.itsStack.Count);
                    continue;
                }
                if (theTop.Current is IEnumerator theNested) { theCoroutine.itsStack.Push(theNested); continue; }
                if (theTop.Current is WaitForSeconds theWait) theCoroutine.itsResumeTime = Time.time + theWait.itsSeconds;
                return;
            }

        }


        private static void Send(GameObject theObject, string theMessage)
        {

            foreach (Component theComponent in theObject.itsComponents) if (theComponent is MonoBehaviour theBehaviour) Call(theBehaviour, theMessage);

        }


        private static void Call(MonoBehaviour theBehaviour, string theMethod)
        {

            theBehaviour.GetType().GetMethod(theMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(theBehaviour, null);

        }


        private class LoopContext : SynchronizationContext
        {

            public override void Post(SendOrPostCallback theCallback, object theState) { itsPosts.Enqueue((theCallback, theState)); }

        }

    }

}
