using UnityEngine;
using UnityEngine.UI;

public class UiToggleSwitcher : MonoBehaviour
{

    /// <summary>
    /// Makes the Toggle on this object clickable or not.
    /// </summary>
    public void SetInteractable(bool theValue)
    {

        GetComponent<Toggle>().interactable = theValue;

    }


}
