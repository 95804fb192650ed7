/*
 * Turns the solver's slow mode on while the pointer is over this object's collider and off when it
 * leaves.
 */
using UnityEngine;

public class SlowAreaProbe : MonoBehaviour
{

    public GameSolver itsHost;

    private void OnMouseEnter(){ itsHost.SetSlowMode(true); }
    private void OnMouseExit() { itsHost.SetSlowMode(false); }

}
