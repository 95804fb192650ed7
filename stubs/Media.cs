// A plain stand-in for the Unity engine, not the engine itself: textures, sprites, sound and text
// assets. Nothing is drawn; a sound is printed where a speaker would play it.
using System;

namespace UnityEngine
{

    /// <summary>
    /// A blank texture: the art is a placeholder.
    /// </summary>
    public class Texture2D : Object
    {

        public int width;
        public int height;

        public Texture2D(int theWidth, int theHeight) { width = theWidth; height = theHeight; }

    }


    public class Sprite : Object
    {

        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D theTexture, Rect theRect, Vector2 thePivot, float thePixelsPerUnit)
        {

            return new Sprite { texture = theTexture, rect = theRect };

        }

    }


    public class SpriteRenderer : Behaviour
    {

        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
        public bool flipX;

    }


    public class AudioClip : Object
    {

    }


    public class AudioSource : Behaviour
    {

        public void PlayOneShot(AudioClip theClip, float theVolume) { Console.WriteLine("sound: " + theClip.name); }

    }


    public class TextAsset : Object
    {

        public TextAsset(string theText) { text = theText; }

        public string text { get; }

    }

}
