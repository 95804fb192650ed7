/*
 * Maps every board reachable from the solved 3x3 board, level by level, where a move turns one 2x2
 * block a quarter turn and turns each of its four tiles by one step. SolveStart runs the search
 * either as a coroutine that yields every itsBreakCount parent boards or on a BackgroundWorker
 * thread. Both paths use itsTileTable and itsRotationTable as shared scratch: FromKey loads a
 * parent board, a move is applied, and ToKey encodes the result. Each level stores the move code
 * that first reached a board, and FindPath looks keys up across levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class GameSolver : MonoBehaviour
{

    /// <summary>
    /// Receives a progress count from either search path; SolverController shows it as a
    /// percentage.
    /// </summary>
    private Action<int> itsProgressSignal;
    private Action itsEndSignal;

    /// <summary>
    /// Index is the grid cell 0..8 read row by row, and the value is the tile id in that cell.
    /// FromKey and both search paths overwrite it, so it only means something between a FromKey and
    /// the next ToKey.
    /// </summary>
    private int[] itsTileTable = new int[9];
    /// <summary>
    /// Quarter turns 0..3 of the tile in each cell, kept parallel to itsTileTable.
    /// </summary>
    private int[] itsRotationTable = new int[9];

    /// <summary>
    /// Cells of the 2x2 block being turned, in cycle order: top-left, top-right, bottom-right,
    /// bottom-left. They are set again for every candidate move.
    /// </summary>
    private int itsTarget0;
    private int itsTarget1;
    private int itsTarget2;
    private int itsTarget3;

    /// <summary>
    /// Number of parent boards the coroutine expands between yields. 232243 times 4 equals the
    /// progress period 928972, so the progress check inside the yield branch fires on every fourth
    /// yield.
    /// </summary>
    private int itsBreakCount = 232243; // normal;

    /// <summary>
    /// Splits a key into tile digits above and rotation digits below. Nine rotation digits, each
    /// 0..3, stay under 1000000000, so the two halves never overlap.
    /// </summary>
    private readonly long itsLong1G = 1000000000L;

    /// <summary>
    /// The index is the search depth. Each dictionary holds the keys first reached at that depth,
    /// mapped to the move code 0..7 that produced them, or to 9 for the solved root at depth 0.
    /// </summary>
    private Dictionary<long, byte>[] itsGameSpace;


    private float itsStartTime;
    private float itsEndTime;
    private float itsWorkTime;
    private enumSolverPhase itsPhase;



    /// <summary>
    /// Only acts in INIT; calls in any other phase are ignored.
    /// </summary>
    public void SolveStart(Action<int> theProgressSignal, Action theEndSignal, bool theBackgroundFlag)
    {

        if (itsPhase == enumSolverPhase.INIT)
        {
            itsProgressSignal = theProgressSignal;
            itsEndSignal = theEndSignal;

            // start sequence
            if (theBackgroundFlag)
            {

                // Abort never clears BACKGROUND; only BgSolverEnd moves it on.
                itsPhase = enumSolverPhase.BACKGROUND;
                SolveSequenceBg();

            }
            else
            {

                itsPhase = enumSolverPhase.BUSY;
                // Started by name so that Abort can stop it with StopCoroutine(string).
                StartCoroutine("SolveSequence");

            }

        }

    }


    private IEnumerator SolveSequence()
    {

        int theScanCounter = 0;

        // Top-left cell of each 2x2 block. Cells 0, 1, 3 and 4 are the only cells whose right,
        // lower and diagonal neighbours all lie on the 3x3 grid.
        int[] theOffsetTable = { 0, 1, 3, 4 };
        // target2 takes theOffset3 (4) and target3 takes theOffset2 (3), so the four targets run
        // round the block in order.
        int theOffset0 = 0;
        int theOffset1 = 1;
        int theOffset2 = 3;
        int theOffset3 = 4;
        int thePeriodCount = 928972;


        itsStartTime = Time.realtimeSinceStartup;

        if (Application.isEditor)  print("Solver: Start at " + itsStartTime);

        // Every coroutine start resets to normal speed, whatever SlowAreaProbe last set.
        SetSlowMode(false);


        // Solved board: tile i sits in cell i with no rotation, which encodes to key
        // 12345678000000000.
        for (int i = 0; i < 9; i++)
        {

            itsTileTable[i] = i;
            itsRotationTable[i] = 0;

        }


        // Sixteen levels: the root plus at most fifteen expansions.
        itsGameSpace = new Dictionary<long, byte>[16];
        itsGameSpace[0] = new Dictionary<long, byte>();
        itsGameSpace[0].Add(ToKey(), 9);


        if (Application.isEditor) print("Solver: " + 0 + " " + itsGameSpace[0].Count + " at " + Time.realtimeSinceStartup);


        // Level N is built only from level N-1, so a board's level is the fewest moves from the
        // solved board.
        for (int theIndexG = 0; theIndexG < 15; theIndexG++)
        {

            // New keys go into a different dictionary from the one being enumerated, so this
            // enumeration stays valid.
            Dictionary<long, byte>.KeyCollection theKeys = itsGameSpace[theIndexG].Keys;

            int theIndexN = theIndexG + 1;

            itsGameSpace[theIndexN] = new Dictionary<long, byte>();

            foreach (long theKey in theKeys)
            {


                // Moves 0..3 turn block i clockwise. Tiles shift from top-left to top-right to
                // bottom-right to bottom-left and back, and each tile's rotation rises by one mod
                // 4.
                for (int i = 0; i < 4; i++)
                {

                    // Each move must start from the parent board, because the steps below change
                    // the scratch tables in place.
                    FromKey(theKey);

                    int theOffset = theOffsetTable[i];

                    itsTarget0 = theOffset + theOffset0;
                    itsTarget1 = theOffset + theOffset1;
                    itsTarget2 = theOffset + theOffset3;
                    itsTarget3 = theOffset + theOffset2;

                    // Example, move 0 on the solved board: tiles become 3,0,2,4,1,5,6,7,8 and
                    // cells 0, 1, 3 and 4 get rotation 1, giving key 302415678110110000.
                    int theSwap = itsTileTable[itsTarget3];
                    itsTileTable[itsTarget3] = itsTileTable[itsTarget2];
                    itsTileTable[itsTarget2] = itsTileTable[itsTarget1];
                    itsTileTable[itsTarget1] = itsTileTable[itsTarget0];
                    itsTileTable[itsTarget0] = theSwap;

                    theSwap = (itsRotationTable[itsTarget3] + 1) % 4;
                    itsRotationTable[itsTarget3] = (itsRotationTable[itsTarget2] + 1) % 4;
                    itsRotationTable[itsTarget2] = (itsRotationTable[itsTarget1] + 1) % 4;
                    itsRotationTable[itsTarget1] = (itsRotationTable[itsTarget0] + 1) % 4;
                    itsRotationTable[itsTarget0] = theSwap;

                    long theNextKey = ToKey();

                    bool theValidFlag = true;

                    // A key already present in any level up to and including this one is skipped.
                    // Each board is therefore stored once, at its first depth, with the first move
                    // code that reached it.
                    for (int j = theIndexN; 0 <= j; j--) if (itsGameSpace[j].ContainsKey(theNextKey)) { theValidFlag = false; break; }

                    if (theValidFlag) itsGameSpace[theIndexN].Add(theNextKey, (byte)i);


                }




                // Moves 4..7 turn the same blocks anticlockwise. Adding 3 mod 4 takes one quarter
                // turn off each tile, which undoes the matching move i.
                for (int i = 0; i < 4; i++)
                {

                    FromKey(theKey);

                    int theOffset = theOffsetTable[i];

                    itsTarget0 = theOffset + theOffset0;
                    itsTarget1 = theOffset + theOffset1;
                    itsTarget2 = theOffset + theOffset3;
                    itsTarget3 = theOffset + theOffset2;

                    int theSwap = itsTileTable[itsTarget0];
                    itsTileTable[itsTarget0] = itsTileTable[itsTarget1];
                    itsTileTable[itsTarget1] = itsTileTable[itsTarget2];
                    itsTileTable[itsTarget2] = itsTileTable[itsTarget3];
                    itsTileTable[itsTarget3] = theSwap;

                    theSwap = (itsRotationTable[itsTarget0] + 3) % 4;
                    itsRotationTable[itsTarget0] = (itsRotationTable[itsTarget1] + 3) % 4;
                    itsRotationTable[itsTarget1] = (itsRotationTable[itsTarget2] + 3) % 4;
                    itsRotationTable[itsTarget2] = (itsRotationTable[itsTarget3] + 3) % 4;
                    itsRotationTable[itsTarget3] = theSwap;

                    long theNextKey = ToKey();

                    bool theValidFlag = true;

                    for (int j = theIndexN; 0 <= j; j--) if (itsGameSpace[j].ContainsKey(theNextKey)) { theValidFlag = false; break; }

                    if (theValidFlag) itsGameSpace[theIndexN].Add(theNextKey, (byte)(i + 4));



                }


                // Counts parent boards, not candidates; each parent yields up to eight candidates.
                if (++theScanCounter % itsBreakCount == 0)
                {

                    // Reports only at multiples of both itsBreakCount and 928972. Both speeds
                    // divide 928972 exactly (232243 x 4 and 21113 x 44).
                    if (theScanCounter % thePeriodCount == 0) itsProgressSignal((theScanCounter / thePeriodCount));

                    // Hands the frame back to Unity. The level dictionaries and the key enumerator
                    // persist until the next frame.
                    yield return null;

                }

            }



            // An empty level means no new boards remain, so every reachable board has been stored
            // and deeper levels stay null.
            if (0 == itsGameSpace[theIndexN].Count) break;
            if (Application.isEditor) print("Solver: " + theIndexN + " " + itsGameSpace[theIndexN].Count + " at " + Time.realtimeSinceStartup);


        }

        // Elapsed real time, returned later by RefWorkTime.
        itsEndTime = Time.realtimeSinceStartup;
        itsWorkTime = itsEndTime - itsStartTime;

        if (Application.isEditor) print("Solver: End at " + itsEndTime + " (" + itsWorkTime + ")");

        itsPhase = enumSolverPhase.READY;
        itsEndSignal();

    }



    /// <summary>
    /// Runs the same search on a BackgroundWorker, with progress and completion coming back through
    /// BgSolverProgress and BgSolverEnd. The start time is stamped after RunWorkerAsync, so the
    /// work may already be under way.
    /// </summary>
    private void SolveSequenceBg()
    {

        BackgroundWorker theBackgroundWorker = new BackgroundWorker();

        theBackgroundWorker.WorkerReportsProgress = true;
        theBackgroundWorker.DoWork += new DoWorkEventHandler(BgSolverWork);
        theBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BgSolverProgress);
        theBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgSolverEnd);
        theBackgroundWorker.RunWorkerAsync();

        itsStartTime = Time.realtimeSinceStartup;

        if (Application.isEditor) print("BgSolver: Start at " + itsStartTime);

    }


    /// <summary>
    /// The same search as SolveSequence, but without yields or editor logging and off the Unity
    /// main thread. It writes the scratch tables, the target fields and itsGameSpace for the whole
    /// run.
    /// </summary>
    private void BgSolverWork(object theSender, DoWorkEventArgs theArgs)
    {

        int theScanCounter = 0;

        int[] theOffsetTable = { 0, 1, 3, 4 };
        int theOffset0 = 0;
        int theOffset1 = 1;
        int theOffset2 = 3;
        int theOffset3 = 4;
        int thePeriodCount = 928972;



        for (int i = 0; i < 9; i++)
        {

            itsTileTable[i] = i;
            itsRotationTable[i] = 0;

        }


        itsGameSpace = new Dictionary<long, byte>[16];
        itsGameSpace[0] = new Dictionary<long, byte>();
        itsGameSpace[0].Add(ToKey(), 9);


        for (int theIndexG = 0; theIndexG < 15; theIndexG++)
        {

            Dictionary<long, byte>.KeyCollection theKeys = itsGameSpace[theIndexG].Keys;

            int theIndexN = theIndexG + 1;

            itsGameSpace[theIndexN] = new Dictionary<long, byte>();

            foreach (long theKey in theKeys)
            {


                for (int i = 0; i < 4; i++)
                {

                    FromKey(theKey);

                    int theOffset = theOffsetTable[i];

                    itsTarget0 = theOffset + theOffset0;
                    itsTarget1 = theOffset + theOffset1;
                    itsTarget2 = theOffset + theOffset3;
                    itsTarget3 = theOffset + theOffset2;

                    int theSwap = itsTileTable[itsTarget3];
                    itsTileTable[itsTarget3] = itsTileTable[itsTarget2];
                    itsTileTable[itsTarget2] = itsTileTable[itsTarget1];
                    itsTileTable[itsTarget1] = itsTileTable[itsTarget0];
                    itsTileTable[itsTarget0] = theSwap;

                    theSwap = (itsRotationTable[itsTarget3] + 1) % 4;
                    itsRotationTable[itsTarget3] = (itsRotationTable[itsTarget2] + 1) % 4;
                    itsRotationTable[itsTarget2] = (itsRotationTable[itsTarget1] + 1) % 4;
                    itsRotationTable[itsTarget1] = (itsRotationTable[itsTarget0] + 1) % 4;
                    itsRotationTable[itsTarget0] = theSwap;

                    long theNextKey = ToKey();

                    bool theValidFlag = true;

                    for (int j = theIndexN; 0 <= j; j--) if (itsGameSpace[j].ContainsKey(theNextKey)) { theValidFlag = false; break; }

                    if (theValidFlag) itsGameSpace[theIndexN].Add(theNextKey, (byte)i);


                }




                for (int i = 0; i < 4; i++)
                {

                    FromKey(theKey);

                    int theOffset = theOffsetTable[i];

                    itsTarget0 = theOffset + theOffset0;
                    itsTarget1 = theOffset + theOffset1;
                    itsTarget2 = theOffset + theOffset3;
                    itsTarget3 = theOffset + theOffset2;

                    int theSwap = itsTileTable[itsTarget0];
                    itsTileTable[itsTarget0] = itsTileTable[itsTarget1];
                    itsTileTable[itsTarget1] = itsTileTable[itsTarget2];
                    itsTileTable[itsTarget2] = itsTileTable[itsTarget3];
                    itsTileTable[itsTarget3] = theSwap;

                    theSwap = (itsRotationTable[itsTarget0] + 3) % 4;
                    itsRotationTable[itsTarget0] = (itsRotationTable[itsTarget1] + 3) % 4;
                    itsRotationTable[itsTarget1] = (itsRotationTable[itsTarget2] + 3) % 4;
                    itsRotationTable[itsTarget2] = (itsRotationTable[itsTarget3] + 3) % 4;
                    itsRotationTable[itsTarget3] = theSwap;

                    long theNextKey = ToKey();

                    bool theValidFlag = true;

                    for (int j = theIndexN; 0 <= j; j--) if (itsGameSpace[j].ContainsKey(theNextKey)) { theValidFlag = false; break; }

                    if (theValidFlag) itsGameSpace[theIndexN].Add(theNextKey, (byte)(i + 4));



                }


                // Reports every 928972 parent boards regardless of slow mode, since there are no
                // frames to yield here.
                if (++theScanCounter % thePeriodCount == 0)
                {

                    (theSender as BackgroundWorker).ReportProgress((theScanCounter / thePeriodCount));

                }

            }


            if (0 == itsGameSpace[theIndexN].Count) break;


        }


    }


    /// <summary>
    /// Forwards the quotient the worker reported, which arrives as ProgressPercentage.
    /// </summary>
    private void BgSolverProgress(object theSender, ProgressChangedEventArgs theArgs)
    {

        itsProgressSignal(theArgs.ProgressPercentage);

    }


    private void BgSolverEnd(object theSender, RunWorkerCompletedEventArgs theArgs)
    {

        // Time is stamped before the error check, so RefWorkTime is updated even for a failed run.
        itsEndTime = Time.realtimeSinceStartup;
        itsWorkTime = itsEndTime - itsStartTime;

        if (Application.isEditor) print("BgSolver: End at " + itsEndTime + " (" + itsWorkTime + ")");

        // A search that threw leaves the map incomplete: drop it rather than report READY.
        if (null != theArgs.Error) { itsGameSpace = null; itsPhase = enumSolverPhase.INIT; return; }


        itsPhase = enumSolverPhase.READY;
        itsEndSignal();

    }



    /// <summary>
    /// Fills cell 8 from the last digit of each half and works back to cell 0. A tile 0 in cell 0
    /// is a leading zero of the upper half and decodes as 0.
    /// </summary>
    private void FromKey(long theKey)
    {

        int theUpper = (int)(theKey / itsLong1G);
        int theLower = (int)(theKey % itsLong1G);


        itsTileTable[8] = theUpper % 10;
        itsRotationTable[8] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[7] = theUpper % 10;
        itsRotationTable[7] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[6] = theUpper % 10;
        itsRotationTable[6] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[5] = theUpper % 10;
        itsRotationTable[5] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[4] = theUpper % 10;
        itsRotationTable[4] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[3] = theUpper % 10;
        itsRotationTable[3] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[2] = theUpper % 10;
        itsRotationTable[2] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[1] = theUpper % 10;
        itsRotationTable[1] = theLower % 10;
        theUpper /= 10; theLower /= 10;

        itsTileTable[0] = theUpper % 10;
        itsRotationTable[0] = theLower % 10;


    }


    /// <summary>
    /// Each step adds t*1000000000 + r for the next cell and multiplies the running sum by ten. The
    /// total equals (tile digits)*1000000000 + (rotation digits), the layout FromKey reverses.
    /// </summary>
    private long ToKey()
    {

        return ((((((((itsTileTable[0] * itsLong1G + itsRotationTable[0]) * 10 + (itsTileTable[1] * itsLong1G + itsRotationTable[1])) * 10 + (itsTileTable[2] * itsLong1G + itsRotationTable[2])) * 10
               + (itsTileTable[3] * itsLong1G + itsRotationTable[3])) * 10 + (itsTileTable[4] * itsLong1G + itsRotationTable[4])) * 10 + (itsTileTable[5] * itsLong1G + itsRotationTable[5])) * 10
                 + (itsTileTable[6] * itsLong1G + itsRotationTable[6])) * 10 + (itsTileTable[7] * itsLong1G + itsRotationTable[7])) * 10 + (itsTileTable[8] * itsLong1G + itsRotationTable[8]);

    }


    /// <summary>
    /// Slow mode yields after 21113 parent boards instead of 232243, so each frame does about an
    /// eleventh of the work.
    /// </summary>
    public void SetSlowMode(bool theValue)
    {

        itsBreakCount = (theValue) ? 21113 : 232243;

    }


    /// <summary>
    /// Only a coroutine search (BUSY) is stopped; a BACKGROUND run keeps going.
    /// </summary>
    public void Abort()
    {

        if (itsPhase == enumSolverPhase.BUSY)
        {

            StopCoroutine("SolveSequence");

            // Levels past the one in progress were never created, hence the null check.
            for (int i = 0; i < 16; i++) { if (null != itsGameSpace[i]) itsGameSpace[i].Clear(); itsGameSpace[i] = null; }
            itsGameSpace = null;

            // Back to INIT, so SolveStart can run again.
            itsPhase = enumSolverPhase.INIT;

        }


    }



    /// <summary>
    /// Scans levels 14 down to 0 and returns the first level holding the key, with its stored move
    /// code. The solved board gives (0, 9); a key found nowhere ends the loop at -1 and gives (-1,
    /// 9).
    /// </summary>
    public (int, int) FindPath(long theKey)
    {

        int theLevel, theMove = 9;

        for (theLevel = 14; 0 <= theLevel; theLevel--)
        {

            if (itsGameSpace[theLevel].ContainsKey(theKey))
            {

                theMove = itsGameSpace[theLevel][theKey];
                break;

            }

        }


        return (theLevel, theMove);

    }


    /// <summary>
    /// Seconds taken by the last completed run.
    /// </summary>
    public float RefWorkTime() { return itsWorkTime; }


    /// <summary>
    /// INIT is the enum default, so a new solver accepts SolveStart.
    /// </summary>
    private enum enumSolverPhase { INIT, BUSY, BACKGROUND, READY };


}
