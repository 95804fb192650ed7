/*
 * Sets the title sprite from the provider in Start, after the provider's Awake has built it.
 */
using UnityEngine;

public class TitleAction : MonoBehaviour
{

    public GameSpriteProvider itsSpriteProvider;





    private void Start()
    {

        GetComponent<SpriteRenderer>().sprite = itsSpriteProvider.GetTitle();

    }


}
