/*
 * Shows a help panel with four pages of text taken from TextAssets. The open page's button is
 * disabled, and the sample image appears only on page 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpAction : MonoBehaviour
{

    public Text itsTextField;
    public Image itsHelpSample;

    public TextAsset[] itsHelpText = new TextAsset[4];
    public UiButtonSwitcher[] itsPageButton = new UiButtonSwitcher[4];


    private bool isActive = false;

    private string[] itsHelpString = new string[4];
    private int itsCurrentPage = -1;


    public void OpenHelp()
    {
        
        // Page 0 loads only on the first open; later opens keep the last page shown.
        if(itsCurrentPage < 0) PageMove(0);

        isActive = true;

        gameObject.SetActive(true);

    }


    public void CloseHelp()
    {
        
        gameObject.SetActive(false);
        
        isActive = false;
        
    }


    public void PageMove(int thePage)
    {

        // Each asset's text is read once and cached.
        if (null == itsHelpString[thePage]) itsHelpString[thePage] = itsHelpText[thePage].text;
        itsTextField.text = itsHelpString[thePage];
        itsHelpSample.enabled = (thePage == 0);

        for (int i = 0; i < 4; i++) itsPageButton[i].SetInteractable(!(i == thePage));

        itsCurrentPage = thePage;

    }


    public bool RefBusy(){ return isActive; }



}
