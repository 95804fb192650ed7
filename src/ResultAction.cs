/*
 * Flashes the result sprite. After a short wait it plays a sound, fades in to 0.8 alpha, holds for
 * 0.1 s, fades out and then hides the renderer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResultAction : MonoBehaviour
{

    public GameSpriteProvider itsSpriteProvider;

    private SpriteRenderer itsRenderer;


    private void Awake()
    {

        itsRenderer = GetComponent<SpriteRenderer>();

    }


    private void Start()
    {

        GetComponent<SpriteRenderer>().sprite = itsSpriteProvider.GetResult();

    }


    public void ShowResult()
    {

        StartCoroutine("ResultSequence");

    }


    private IEnumerator ResultSequence()
    {

        float theAlpha = 0;

        Color theColor = new Color(1, 1, 1, 0);


        yield return new WaitForSeconds(0.05f);

        AudioClipPlayer.PlayResult();


        itsRenderer.color = theColor;
        itsRenderer.enabled = true;
        while (theAlpha < 0.8f)
        {

            yield return null;

            // Alpha rises 8 per second and jumps to 0.8 once above 0.5, which ends the loop. At 60
            // fps it reaches 0.53 after four frames and then snaps to 0.8.
            theAlpha += 8 * Time.deltaTime;
            if (0.5f < theAlpha) theAlpha = 0.8f;

            theColor.a = theAlpha;
            itsRenderer.color = theColor;

        }


        yield return new WaitForSeconds(0.1f);


        while (0 < theAlpha)
        {

            yield return null;

            // Fading out from 0.8 at 8 per second takes about 0.1 s.
            theAlpha -= 8 * Time.deltaTime;
            if (theAlpha < 0) theAlpha = 0;

            theColor.a = theAlpha;
            itsRenderer.color = theColor;

        }


        itsRenderer.enabled = false;

    }



}
