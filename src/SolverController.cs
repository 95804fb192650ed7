/*
 * Runs the solver panel. WakeUp shows it and either auto-closes it or offers a start, and
 * SolverStart launches GameSolver in foreground or background mode. OnSolverProgress and
 * OnSolverEnd update the progress snails and text. isWorking blocks a second start, and isReady
 * marks a finished map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SolverController : MonoBehaviour
{

    public UiButtonSwitcher itsStartButton;
    public UiButtonSwitcher itsCancelButton;
    public UiToggleSwitcher itsBgModeToggle;

    public Text itsProgressText;
    public GameObject itsProgressGuide1;
    public Transform itsProgressSnail1;
    public GameObject itsProgressGuide2;
    public Transform itsProgressSnail2;

    public Text itsInfoText;
    public TextAsset[] itsInfoTextAsset = new TextAsset[5];

    private Action itsSolverReadySignal;
    private Action itsSolverClosedSignal;
    private GameSolver itsSolver;
    private bool itsBackgroundMode;
    private Vector3 itsSnailPosition = new Vector3(-50, 7.5f, 0);


    private bool isWorking = false;
    private bool isReady = false;



    public void SetDelegate(Action theReadySignal, Action theClosedSignal)
    {

        itsSolverReadySignal = theReadySignal;
        itsSolverClosedSignal = theClosedSignal;

    }


    public void WakeUp()
    {

        // The solver sits on this same object, so deactivating the panel stops a coroutine search;
        // only the background worker keeps running.
        if (null == itsSolver) itsSolver = GetComponent<GameSolver>();

        gameObject.SetActive(true);

        if (isReady)
        {

            StartCoroutine("AutoCloseSequence");

        }
        else if (isWorking) { 
            StartCoroutine("AutoCloseSequence");
        }
        else
        {

            // systemMemorySize is in megabytes. Below 8190, start and background mode are disabled
            // and info text 1 is shown.
            if (SystemInfo.systemMemorySize < 8190)
            {

                itsInfoText.text = itsInfoTextAsset[1].text;
                itsStartButton.SetInteractable(false);
                itsBgModeToggle.SetInteractable(false);

            }
            else { 
                itsInfoText.text = itsInfoTextAsset[0].text;            
            }

        }

    }


    private IEnumerator AutoCloseSequence()
    {

        yield return new WaitForSeconds(5);

        gameObject.SetActive(false);

        itsSolverClosedSignal();

    }



    public void SolverStart()
    {

        if (false == isWorking)
        {

            isWorking = true;

            itsBackgroundMode = itsBgModeToggle.GetComponent<Toggle>().isOn;
            // Started by name; the method it names is SolvSequence.
            StartCoroutine("SolvSequence");

        }

    }


    private IEnumerator SolvSequence()
    {

        // Waits one frame before locking the controls and starting the solver.
        yield return null;

        
        itsStartButton.SetInteractable(false);
        itsBgModeToggle.SetInteractable(false);

        itsProgressText.text = "0%";
        itsSnailPosition.x = -50;
        itsProgressSnail1.localPosition = itsSnailPosition;
        itsProgressGuide1.SetActive(true);
        itsSolver.SolveStart(OnSolverProgress, OnSolverEnd, itsBackgroundMode);

        if (itsBackgroundMode)
        {

            // Abort ignores a background run, so cancel is disabled.
            itsCancelButton.SetInteractable(false);

            itsInfoText.text = itsInfoTextAsset[2].text;

            yield return new WaitForSeconds(0.5f);

            itsProgressSnail2.localPosition = itsSnailPosition;
            itsProgressGuide2.SetActive(true);
            // The panel closes after half a second, and the second guide keeps showing progress.
            gameObject.SetActive(false);
            itsSolverClosedSignal();

        }
        else 
        {
            itsInfoText.text = itsInfoTextAsset[3].text;
        }


    }



    private void OnSolverEnd()
    {
        
        System.GC.Collect();

        isReady = true;
        itsSolverReadySignal();
        AudioClipPlayer.PlaySolver();
        itsInfoText.text = itsInfoTextAsset[4].text + Mathf.RoundToInt(itsSolver.RefWorkTime()) + "s";

        // In foreground mode the panel stays open until here, because closing it earlier would
        // stop the search coroutine.
        if (itsBackgroundMode) {
            itsProgressGuide2.SetActive(false);
        }
        else { 
            itsCancelButton.SetInteractable(false); 
            gameObject.SetActive(false);
            itsSolverClosedSignal();
        }

        isWorking = false;

    }



    public void OnSolverProgress(int theValue)
    {

        itsProgressText.text = (theValue.ToString() + "%");
        // The snail's x runs from -50 at 0 to 50 at 100.
        itsSnailPosition.x = (theValue - 50) * 1;
        itsProgressSnail1.localPosition = itsSnailPosition;
        if(itsBackgroundMode) itsProgressSnail2.localPosition = itsSnailPosition;

    }



    public void SolverCancel()
    {

        // Only a running search is reset; the panel always closes and signals.
        if (isWorking)
        {

            itsProgressText.text = "";
            itsProgressGuide1.SetActive(false);
            itsInfoText.text = "";

            itsSolver.Abort();
            System.GC.Collect();

            isWorking = false;

            itsStartButton.SetInteractable(true);
            itsBgModeToggle.SetInteractable(true);

        }

        gameObject.SetActive(false);

        itsSolverClosedSignal();

    }


    public (int, int) FindPath(int theTileKey, int theRotationKey)
    {

        // Rebuilds the solver key as tile digits times 1000000000 plus rotation digits.
        return itsSolver.FindPath(theTileKey * 1000000000L + theRotationKey);

    }



}
