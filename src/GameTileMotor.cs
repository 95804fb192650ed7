/*
 * Places and animates one board tile. SetUp puts it in its home cell, and MovePosition snaps it to
 * a cell and quarter-turn count. MoveAnimation glides it to a target in a coroutine, during which
 * RefBusy returns true. Cell indices map to local coordinates -1..1 on each axis.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameTileMotor : MonoBehaviour
{

    private Transform itsTransform;
    private Transform itsFrameTransform;

    private int itsTileId = 0;
    private int itsPosition = 0;
    private int itsRotation = 0;

    private float itsTargetPosX = 0;
    private float itsTargetPosY = 0;
    private float itsTargetAngle = 0;
    private float itsTurnDelay;

    private bool isBusy = false;


    private void Awake()
    {

        itsTransform = transform;
        // Child found by name; SetPosition keeps it unrotated in world space while the tile turns.
        itsFrameTransform = itsTransform.Find("TileFrame");

    }


    public void SetUp(int theId)
    {

        itsTileId = theId;
        itsPosition = itsTileId;
        itsRotation = 0;

        SetPosition();

    }


    public void MoveAnimation(int thePosition, int theRotation, float theDelay)
    {

        if (thePosition != itsPosition || theRotation != itsRotation)
        {

            isBusy = true;

            // Cell 0 gives (-1, 1), cell 4 gives (0, 0) and cell 8 gives (1, -1); each quarter
            // turn is -90 degrees.
            itsTargetPosX = thePosition % 3 - 1;
            itsTargetPosY = 1 - thePosition / 3;
            itsTargetAngle = -90 * theRotation;
            // itsPosition and itsRotation are left unchanged here, so the change check compares
            // against the last SetUp or MovePosition values.
            itsTurnDelay = theDelay;

            StartCoroutine("MoveSequence");

        }

    }


    private IEnumerator MoveSequence()
    {

        float theStartTime = Time.time;
        float theTime = 0;

        float theStartAngle = itsTransform.localEulerAngles.z;
        float theStartPosX = itsTransform.position.x;
        float theStartPosY = itsTransform.position.y;

        // Moves the tile along its local forward axis by -0.2 plus 0.02 per id: tile 0 shifts -0.2
        // and tile 8 shifts -0.04, giving each moving tile its own depth.
        itsTransform.Translate((-0.2f + itsTileId * 0.02f) * Vector3.forward);

        yield return null;

        theTime = Time.time - theStartTime;

        // A zero delay skips the loop, so the divisions below never see zero.
        while (theTime < itsTurnDelay)
        {

            float theX = Mathf.Lerp(theStartPosX, itsTargetPosX, theTime / itsTurnDelay);
            float theY = Mathf.Lerp(theStartPosY, itsTargetPosY, theTime / itsTurnDelay);
            // LerpAngle takes the short way round, so going from 270 to 0 turns 90 degrees rather
            // than 270.
            float theZ = Mathf.LerpAngle(theStartAngle, itsTargetAngle, theTime / itsTurnDelay);

            itsTransform.localPosition = new Vector3(theX, theY, itsTransform.position.z);
            itsTransform.localEulerAngles = new Vector3(0, 0, theZ);

            yield return null;

            theTime = Time.time - theStartTime;

        }


        isBusy = false;

    }



    public void MovePosition(int thePosition, int theRotation)
    {

        if (itsPosition != thePosition || itsRotation != theRotation)
        {

            itsPosition = thePosition;
            itsRotation = theRotation;
            SetPosition();

        }


    }


    private void SetPosition()
    {

        // Also returns z to 0, dropping any depth shift left by an animation.
        itsTransform.localPosition = new Vector3(itsPosition % 3 - 1, 1 - itsPosition / 3, 0);
        itsTransform.localEulerAngles = new Vector3(0, 0, -90 * itsRotation);
        itsFrameTransform.rotation = Quaternion.identity;

    }



    public bool RefBusy() { return isBusy; }



}
