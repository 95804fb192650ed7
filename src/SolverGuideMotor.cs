/*
 * Shows a spinning guide over one of the four 2x2 blocks. SetStatus picks the block and spin
 * direction from a code 0..7, a negative code hides the guide, and Update turns it each frame.
 */
using UnityEngine;

public class SolverGuideMotor : MonoBehaviour
{

    private Transform itsTransform;
    private SpriteRenderer itsRenderer;

    private int itsStatus = -1;
    private readonly Vector3[] itsPositionTable = { new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f,-0.5f,-0.5f) };
    readonly Vector3[] itsRotationTable = { new Vector3(0,0, 90), new Vector3(0, 0, -90)};

    private Vector3 itsRotation;

    private void Awake()
    {
        itsTransform = transform;
        itsRenderer = GetComponent<SpriteRenderer>();
    }



    private void Update()
    {

        if(0 <= itsStatus) itsTransform.Rotate(itsRotation * Time.deltaTime);

    }


    public void SetUp( Sprite theSprite)
    {

        GetComponent<SpriteRenderer>().sprite = theSprite;
        transform.position = new Vector3( 0, 0, -0.5f);

    }


    public void SetStatus( int theStatus)
    {

        if (itsStatus != theStatus)
        {

            if (0 <= theStatus)
            {

                if (itsStatus < 0) itsRenderer.enabled = true;

                // status%4 picks the block centre in the order top-left, top-right, bottom-left,
                // bottom-right, matching block offsets 0, 1, 3 and 4. Codes 0..3 spin at +90
                // degrees per second and 4..7 at -90.
                itsTransform.position = itsPositionTable[theStatus % 4];
                itsRotation = itsRotationTable[theStatus / 4];


            }
            else
            {

                itsRenderer.enabled = false;

            }

            itsStatus = theStatus;

        }


    }


}
