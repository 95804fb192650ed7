// A plain stand-in for the Unity engine, not the engine itself: time, input, saved preferences,
// the application, the camera and 2D colliders, with only the members that the game's scripts
// and the start call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{

    public static class Time
    {

        private static Stopwatch itsClock = Stopwatch.StartNew();

        /// <summary>
        /// The real time at the start of this frame.
        /// </summary>
        public static float time { get; private set; }

        /// <summary>
        /// The last frame's length, at most a third of a second.
        /// </summary>
        public static float deltaTime { get; private set; }

        public static float realtimeSinceStartup => (float)itsClock.Elapsed.TotalSeconds;

        internal static void Tick()
        {

            float theNow = realtimeSinceStartup;
            deltaTime = Math.Min(theNow - time, 0.3333f);
            time = theNow;

        }

    }


    public enum KeyCode { Return, L, S }


    /// <summary>
    /// What the host feeds in holds for one frame: keys pressed together, a mouse button press.
    /// </summary>
    public static class Input
    {

        private static HashSet<KeyCode> itsKeys = new HashSet<KeyCode>();
        private static int itsMouseButton = -1;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode theKey) { return itsKeys.Contains(theKey); }

        public static bool GetKeyDown(KeyCode theKey) { return itsKeys.Contains(theKey); }

        public static bool GetMouseButtonDown(int theButton) { return itsMouseButton == theButton; }

        public static void PressKeys(IEnumerable<KeyCode> theKeys) { itsKeys.UnionWith(theKeys); }

        public static void MoveMouse(Vector3 thePosition) { mousePosition = thePosition; }

        public static void PressMouseButton(int theButton) { itsMouseButton = theButton; }

        internal static void EndFrame() { itsKeys.Clear(); itsMouseButton = -1; }

    }


    /// <summary>
    /// Kept in a file, key=value a line: the one that the PLAYER_PREFS setting names, else
    /// PlayerPrefs.txt in the user's local data folder.
    /// </summary>
    public static class PlayerPrefs
    {

        private static string FilePath => Environment.GetEnvironmentVariable("PLAYER_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PlayerPrefs.txt");


        public static int GetInt(string theKey, int theDefault)
        {

            return Read().TryGetValue(theKey, out string theValue) ? int.Parse(theValue) : theDefault;

        }


        public static void SetInt(string theKey, int theValue)
        {

            Dictionary<string, string> thePrefs = Read();
            thePrefs[theKey] = theValue.ToString();
            File.WriteAllLines(FilePath, thePrefs.Select(thePref => thePref.Key + "=" + thePref.Value));

        }


        private static Dictionary<string, string> Read()
        {

            if (!File.Exists(FilePath)) return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath).Select(theLine => theLine.Split('=', 2)).ToDictionary(thePair => thePair[0], thePair => thePair[1]);

        }

    }


    public static class Application
    {

        public static bool isEditor => false;

        public static void Quit() { EngineLoop.isQuitting = true; }

    }


    public static class SystemInfo
    {

        /// <summary>
        /// In megabytes: what this process may really use, the machine's memory or a lower limit
        /// set on the process.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);

    }


    /// <summary>
    /// An orthographic camera looking along +z; its screen is pixelWidth by pixelHeight, and
    /// orthographicSize world units span half its height.
    /// </summary>
    public class Camera : Behaviour
    {

        public float orthographicSize = 3;
        public int pixelWidth = 1024;
        public int pixelHeight = 768;


        public static Camera main
        {
            get
            {
                foreach (GameObject theObject in GameObject.itsScene)
                {
                    Camera theCamera = theObject.GetComponent<Camera>();
                    if (null != theCamera && theObject.activeInHierarchy) return theCamera;
                }
                return null;
            }
        }


        public Vector3 ScreenToWorldPoint(Vector3 thePoint)
        {

            float theUnit = 2 * orthographicSize / pixelHeight;
            Vector3 theCenter = transform.position;
            return new Vector3(theCenter.x + (thePoint.x - pixelWidth / 2f) * theUnit, theCenter.y + (thePoint.y - pixelHeight / 2f) * theUnit, theCenter.z + thePoint.z);

        }


        public Vector3 WorldToScreenPoint(Vector3 thePoint)
        {

            float theUnit = 2 * orthographicSize / pixelHeight;
            Vector3 theCenter = transform.position;
            return new Vector3((thePoint.x - theCenter.x) / theUnit + pixelWidth / 2f, (thePoint.y - theCenter.y) / theUnit + pixelHeight / 2f, thePoint.z - theCenter.z);

        }

    }


    public class Collider2D : Behaviour
    {

    }


    /// <summary>
    /// An upright box of size around its object's position.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {

        public Vector2 size = new Vector2(1, 1);

    }


    public static class Physics2D
    {

        public static Collider2D OverlapPoint(Vector2 thePoint)
        {

            foreach (GameObject theObject in GameObject.itsScene)
            {
                BoxCollider2D theBox = theObject.GetComponent<BoxCollider2D>();
                if (null == theBox || !theBox.enabled || !theObject.activeInHierarchy) continue;
                Vector3 theCenter = theObject.transform.position;
                if (Math.Abs(thePoint.x - theCenter.x) <= theBox.size.x / 2 && Math.Abs(thePoint.y - theCenter.y) <= theBox.size.y / 2) return theBox;
            }
            return null;

        }

    }

}
