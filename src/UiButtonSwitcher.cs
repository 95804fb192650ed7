using UnityEngine;
using UnityEngine.UI;

public class UiButtonSwitcher : MonoBehaviour
{

    /// <summary>
    /// Makes the Button on this object clickable or not; it may be called before the object first
    /// shows, so it looks the button up each time.
    /// </summary>
    public void SetInteractable(bool theValue)
    {

        GetComponent<Button>().interactable = theValue;

    }


}
