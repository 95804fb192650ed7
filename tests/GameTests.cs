/*
 * Drives whole game scenes through the same text commands a user types, then checks what comes
 * out: the screen text, the sounds that the stub AudioSource prints to Console, and the lines of
 * the PlayerPrefs file. The constructor points PLAYER_PREFS at a fresh temporary file and sends
 * Console output to a StringWriter. Both settings are process-wide, so the assembly attribute
 * turns off parallel tests. Run cuts out of that writer only what one command added. Board, Count
 * and Pref pick out the nine cells, the number of times a text appears, and one saved value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the scene that the start builds, with input as a user gives it, and reads what
/// the user sees: the screen, the sounds, and the saved PlayerPrefs (a file of the test's own).
/// </summary>
public class GameTests
{

    /// <summary>
    /// The nine cells in row order. Each cell is a tile number, a slash and that tile's turn count,
    /// and every count is 0 here.
    /// </summary>
    private const string Solved = "1/0 2/0 3/0 4/0 5/0 6/0 7/0 8/0 9/0";

    private readonly StringWriter itsOutput = new StringWriter();
    /// <summary>
    /// GetTempFileName creates an empty file. Pref can therefore read it before anything is saved,
    /// and a new scene finds no keys and uses its defaults.
    /// </summary>
    private readonly string itsPrefs = Path.GetTempFileName();


    public GameTests()
    {

        // xUnit makes a new instance for each test, so each test gets its own prefs file and its
        // own output writer.
        Environment.SetEnvironmentVariable("PLAYER_PREFS", itsPrefs);
        Console.SetOut(itsOutput);

    }


    /// <summary>
    /// The sounds that played during the command, then the screen.
    /// </summary>
    private string Run(GameScene theScene, string theLine)
    {

        // Marks how much output came before the command, so the Substring keeps only the sound
        // lines that this command printed.
        int theStart = itsOutput.GetStringBuilder().Length;
        string theScreen = theScene.Command(theLine);
        return itsOutput.ToString().Substring(theStart) + theScreen;

    }


    private static string Board(string theScreen)
    {

        string[] theLines = theScreen.Split('\n');
        // If the screen has no "board:" line, IndexOf gives -1 and the next line reads the first
        // three lines of the screen instead.
        int theTop = Array.IndexOf(theLines, "board:");
        return string.Join(" ", theLines.Skip(theTop + 1).Take(3).SelectMany(theLine => theLine.Split(' ', StringSplitOptions.RemoveEmptyEntries)));

    }


    /// <summary>
    /// Regex.Escape makes thePart match literally. Matches do not overlap, so each "sound:
    /// TileStop" counts once.
    /// </summary>
    private static int Count(string theText, string thePart) { return Regex.Matches(theText, Regex.Escape(thePart)).Count; }

    /// <summary>
    /// Gives null when the key is absent. The values come from SetInt, so a stored number loses its
    /// leading zeros.
    /// </summary>
    private string Pref(string theKey) { return File.ReadAllLines(itsPrefs).FirstOrDefault(theLine => theLine.StartsWith(theKey + "="))?.Split('=')[1]; }


    [Fact]
    public void StartShowsTheSolvedBoardAndTitle()
    {

        string theScreen = new GameScene().Screen();
        Assert.Equal(Solved, Board(theScreen));
        // The prefs file is empty, so speed 5 is the default speed.
        Assert.Contains("Title\n", theScreen);
        Assert.Contains("Speed: 5\n", theScreen);

    }


    [Fact]
    public void LeftClickTurnsABlockClockwiseAndRightClickAnticlockwise()
    {

        GameScene theScene = new GameScene();
        string theScreen = Run(theScene, "click 0");
        // A clockwise turn of the top-left block, cells 0, 1, 3 and 4. The block held 1, 2, 4 and
        // 5. Cell 0 takes 4 from below, cell 1 takes 1, cell 4 takes 2 and cell 3 takes 5. Each
        // moved tile's count goes from 0 to 1.
        Assert.Equal("4/1 1/1 3/0 5/1 2/1 6/0 7/0 8/0 9/0", Board(theScreen));
        Assert.Equal(1, Count(theScreen, "sound: TileStop"));
        // Status1 is each cell's tile minus one in row order, so 4,1,3,5,2,6,7,8,9 becomes
        // 302415678. Status2 is the turn counts 1,1,0,1,1,0,0,0,0.
        Assert.Equal("302415678", Pref("UserPrefs_Status1"));
        Assert.Equal("110110000", Pref("UserPrefs_Status2"));
        // The rotator ends a whole quarter turn round, back at its own depth.
        Transform theRotator = Physics2D.OverlapPoint(new Vector2(-0.5f, 0.5f)).transform.parent.Find("GameRotator_0");
        // A clockwise quarter turn is -90 degrees about z, which reads back as 270. The third
        // argument is the number of decimal places compared.
        Assert.Equal(270f, theRotator.localEulerAngles.z, 3);
        Assert.Equal(0f, theRotator.position.z, 3);

        // An anticlockwise turn of the block at cells 4, 5, 7 and 8. The block held 2/1, 6/0, 8/0
        // and 9/0, and afterwards reads 6, 9, 8 and 2. Counts change by 3 modulo 4, so 2 goes from
        // 1 to 0 and the others go from 0 to 3.
        theScreen = Run(theScene, "click 3 right");
        Assert.Equal("4/1 1/1 3/0 5/1 6/3 9/3 7/0 2/0 8/3", Board(theScreen));
        Assert.DoesNotContain("Result", theScreen);

    }


    [Fact]
    public void ATurnThatSolvesTheBoardShowsTheResult()
    {

        GameScene theScene = new GameScene();
        Run(theScene, "click 2");
        // The right click turns the same block back, which returns the board to the solved state.
        string theScreen = Run(theScene, "click 2 right");
        Assert.Equal(Solved, Board(theScreen));
        Assert.Contains("sound: Result", theScreen);
        Assert.Contains("Result (faded in and out)", theScreen);

    }


    [Fact]
    public void ShuffleMixesTheBoardAndSavesIt()
    {

        string theScreen = Run(new GameScene(), "press Shuffle");
        string[] theCells = Board(theScreen).Split(' ');
        Assert.NotEqual(Solved, Board(theScreen));
        // The shuffle only permutes the tiles: the first character of every cell, sorted, still
        // gives 1 to 9.
        Assert.Equal("123456789", string.Concat(theCells.Select(theCell => theCell[0]).OrderBy(theTile => theTile)));
        // The whole shuffle plays one TileStop, not one per turn.
        Assert.Equal(1, Count(theScreen, "sound: TileStop"));
        // Leading zeros are trimmed because the saved int has lost them. Status2 is trimmed on
        // both sides for the same reason.
        Assert.Equal(string.Concat(theCells.Select(theCell => theCell[0] - '1')).TrimStart('0'), Pref("UserPrefs_Status1"));
        Assert.Equal(string.Concat(theCells.Select(theCell => theCell[2])).TrimStart('0'), Pref("UserPrefs_Status2").TrimStart('0'));

    }


    [Fact]
    public void ResetSolvesTheBoardAtOnce()
    {

        GameScene theScene = new GameScene();
        Run(theScene, "press Shuffle");
        string theScreen = Run(theScene, "press Reset");
        Assert.Equal(Solved, Board(theScreen));
        Assert.Equal(1, Count(theScreen, "sound: TileStop"));
        // The solved board saves 012345678, which reads back as 12345678.
        Assert.Equal("12345678", Pref("UserPrefs_Status1"));

    }


    [Fact]
    public void ReverseSwapsTheMouseButtonsAndFlipsTheTurnButtons()
    {

        GameScene theScene = new GameScene();
        string theScreen = Run(theScene, "toggle Reverse");
        Assert.Contains("turn buttons: reversed reversed reversed reversed", theScreen);
        // With Reverse on, a left click turns anticlockwise. Cell 0 takes 2 from cell 1, cell 1
        // takes 5, cell 4 takes 4 and cell 3 takes 1. Each moved tile gets a count of 3, and the
        // right click that follows undoes the turn.
        Assert.Equal("2/3 5/3 3/0 1/3 4/3 6/0 7/0 8/0 9/0", Board(Run(theScene, "click 0")));
        Assert.Equal(Solved, Board(Run(theScene, "click 0 right")));

        theScreen = Run(theScene, "toggle Reverse");
        Assert.Contains("turn buttons: normal normal normal normal", theScreen);
        Assert.Equal("4/1 1/1 3/0 5/1 2/1 6/0 7/0 8/0 9/0", Board(Run(theScene, "click 0")));

    }


    [Fact]
    public void TheSpeedSliderSetsTheTurnTime()
    {

        GameScene theScene = new GameScene();
        Run(theScene, "slide 0");
        // The slider at 0 saves 10 and the slider at 10 saves 0, so the saved value runs opposite
        // to the slider.
        Assert.Equal("10", Pref("UserPrefs_Animation"));
        theScene.Do("click 0");
        theScene.RunFor(0.3f);
        // At slider 0 the turn is still moving after 0.3 seconds, so its stop sound has not played
        // yet.
        Assert.DoesNotContain("sound: TileStop", itsOutput.ToString());
        theScene.Settle(0);
        Assert.Contains("sound: TileStop", itsOutput.ToString());

        Run(theScene, "slide 10");
        Assert.Equal("0", Pref("UserPrefs_Animation"));
        theScene.Do("click 1");
        theScene.RunFor(0.3f);
        // At slider 10 the second turn finishes within 0.3 seconds, which adds the second
        // TileStop.
        Assert.Equal(2, Count(itsOutput.ToString(), "sound: TileStop"));

    }


    [Fact]
    public void TheBoardAndSpeedComeBackOnTheNextRun()
    {

        GameScene theScene = new GameScene();
        Run(theScene, "slide 3");
        string theBoard = Board(Run(theScene, "click 1 right"));

        // A new scene reads the same prefs file, so it gets back both the board and the speed.
        string theScreen = new GameScene().Screen();
        Assert.Equal(theBoard, Board(theScreen));
        Assert.Contains("Speed: 3\n", theScreen);

    }


    [Fact]
    public void HelpOpensAtPageOneThenAtTheLastPageShown()
    {

        GameScene theScene = new GameScene();
        string theScreen = Run(theScene, "press Help");
        Assert.Contains("HelpText: Bring every tile", theScreen);
        Assert.Contains("Sample (picture)", theScreen);
        // The button of the page being shown is disabled, and only page 1 shows the sample
        // picture.
        Assert.Contains("[Page1] (disabled)\n  [Page2]\n", theScreen);

        theScreen = Run(theScene, "press Page3");
        Assert.Contains("HelpText: Shuffle makes 30 random turns", theScreen);
        Assert.DoesNotContain("Sample", theScreen);
        Assert.Contains("[Page1]\n  [Page2]\n  [Page3] (disabled)\n", theScreen);

        Assert.DoesNotContain("HelpPanel", Run(theScene, "press Close"));
        // Help reopens at the last page shown, not at page 1.
        Assert.Contains("HelpText: Shuffle makes 30 random turns", Run(theScene, "press Help"));

    }


    [Fact]
    public void QuitEndsTheProgram()
    {

        // The echo lines show that Main stops reading input after Quit, so the click line is never
        // run.
        Console.SetIn(new StringReader("press Quit\nclick 0\n"));
        Program.Main();
        Assert.Contains("> press Quit", itsOutput.ToString());
        Assert.DoesNotContain("> click 0", itsOutput.ToString());

    }


    [Fact]
    public void ClicksWhileATurnShuffleOrHelpIsUnderWayAreIgnored()
    {

        GameScene theScene = new GameScene();
        theScene.Do("click 0");
        theScene.Do("click 1");
        // The second click comes while the first turn is still moving, so only the first turn
        // shows on the board.
        Assert.Equal("4/1 1/1 3/0 5/1 2/1 6/0 7/0 8/0 9/0", Board(Run(theScene, "wait 0.1")));

        theScene.Do("press Shuffle");
        theScene.Do("click 0");
        Assert.Equal(1, Count(Run(theScene, "wait 0.1"), "sound: TileStop"));

        Run(theScene, "press Reset");
        Run(theScene, "press Help");
        string theScreen = Run(theScene, "click 0");
        // With the help panel open, a board click neither moves a tile nor plays a sound.
        Assert.Equal(Solved, Board(theScreen));
        Assert.DoesNotContain("sound", theScreen);

    }


    [Fact]
    public void TheSolverRefusesToStartBelow8190MB()
    {

        // The check runs in a child process, so the heap limit applies only to that process.
        ProcessStartInfo theStart = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // 0x100000000 bytes is 4096 MB. The stub SystemInfo computes its size from the GC's
        // TotalAvailableMemoryBytes, which this limit lowers, so the solver sees less than 8190.
        theStart.Environment["DOTNET_GCHeapHardLimit"] = "0x100000000";
        using Process theProcess = Process.Start(theStart);
        theProcess.StandardInput.Write("keys S L Return\npress Start\n");
        // Closing standard input ends the input, so ReadToEnd returns once the process closes its
        // output.
        theProcess.StandardInput.Close();
        string theOutput = theProcess.StandardOutput.ReadToEnd();
        theProcess.WaitForExit();

        // Starts the check at the echo of the Start press, leaving out the earlier screens.
        string theScreen = theOutput.Substring(theOutput.IndexOf("> press Start"));
        Assert.Contains("InfoText: Not enough memory", theScreen);
        Assert.Contains("[Start] (disabled)", theScreen);
        Assert.Contains("[ ] Background (disabled)", theScreen);
        Assert.DoesNotContain("ProgressText", theScreen);

    }


    [Fact]
    public void AForegroundSearchYieldsMoreOftenOverTheSlowAreaAndCancelStopsIt()
    {

        GameScene theScene = new GameScene();
        Run(theScene, "keys S L Return");
        string theScreen = Run(theScene, "press Start");
        Assert.Contains("ProgressText: 0%", theScreen);
        Assert.Contains("Snail1 at -50", theScreen);
        Assert.Contains("InfoText: Searching...", theScreen);
        Assert.Contains("[Start] (disabled)", theScreen);

        float theNormal = FrameRate(Run(theScene, "wait 5"));
        Run(theScene, "hover SlowArea");
        float theSlow = FrameRate(Run(theScene, "wait 5"));
        // The frame rate more than doubles while the pointer rests on the slow area.
        Assert.True(2 * theNormal < theSlow, theNormal + " then " + theSlow);

        Assert.DoesNotContain("SolverPanel", Run(theScene, "press Cancel"));
        theScreen = Run(theScene, "keys S L Return");
        Assert.Contains("InfoText: The solver maps", theScreen);
        Assert.Contains("[Start]\n", theScreen);
        Assert.DoesNotContain("ProgressText", theScreen);
        // Once the search is cancelled, the frame rate goes back above 30.
        Assert.True(30 < FrameRate(theScreen), theScreen);

    }


    private static float FrameRate(string theScreen)
    {

        // Reads the first frame rate on the screen. A screen without that line gives an empty
        // group, and the parse then throws.
        return float.Parse(Regex.Match(theScreen, @"frames per second: ([\d.]+)").Groups[1].Value);

    }


    /// <summary>
    /// The one full search of the suite (some ten minutes), in the background; the hints and the
    /// step by step reset then run on the ready solver.
    /// </summary>
    [Fact]
    public void ABackgroundSearchGivesHintsAndAResetStepByStep()
    {

        GameScene theScene = new GameScene();
        Run(theScene, "keys S L Return");
        Run(theScene, "toggle Background");
        string theScreen = Run(theScene, "press Start");
        Assert.DoesNotContain("SolverPanel", theScreen);
        // With Background on, the solver panel closes at once and a second progress guide shows
        // the search instead.
        Assert.Contains("ProgressGuide2:\n  Snail2 at -50", theScreen);

        theScreen = Run(theScene, "keys S L Return");
        Assert.Contains("InfoText: Searching in the background", theScreen);
        Assert.Contains("[Cancel] (disabled)", theScreen);
        Assert.DoesNotContain("SolverPanel", Run(theScene, "wait 6"));

        // Polls in 10-second waits for up to 2400 seconds until the Solver sound marks the end of
        // the search.
        float theEnd = Time.realtimeSinceStartup + 2400;
        do theScreen = Run(theScene, "wait 10"); while (!theScreen.Contains("sound: Solver") && Time.realtimeSinceStartup < theEnd);
        Assert.Contains("[ ] Hint", theScreen);
        Assert.DoesNotContain("ProgressGuide2", theScreen);
        Assert.Matches(@"InfoText: Solver ready in \d+s", Run(theScene, "keys S L Return"));
        Run(theScene, "wait 6");

        theScreen = Run(theScene, "toggle Hint");
        Assert.Contains("HintText: ---", theScreen);
        Assert.DoesNotContain("hint guide", theScreen);
        theScreen = Run(theScene, "click 0");
        // The hint text reads as a number, L or R, and a block corner. The guide marks that same
        // corner.
        Assert.Contains("HintText: 1L0", theScreen);
        Assert.Contains("hint guide: corner 0", theScreen);
        theScreen = Run(theScene, "click 3");
        Assert.Contains("HintText: 2L3", theScreen);
        Assert.Contains("hint guide: corner 3", theScreen);
        theScreen = Run(theScene, "toggle Hint");
        Assert.DoesNotContain("HintText", theScreen);
        Assert.DoesNotContain("hint guide", theScreen);

        Run(theScene, "toggle Hint");
        // The leading number of the hint is the count of turns still needed.
        int theDistance = int.Parse(Regex.Match(Run(theScene, "press Shuffle"), @"HintText: (\d+)[LR]\d").Groups[1].Value);
        theScreen = Run(theScene, "press Reset");
        Assert.Equal(Solved, Board(theScreen));
        // Once the solver is ready, Reset turns one step at a time. It plays one TileStop per
        // turn, as many as the hint's count, instead of the single sound of an instant reset.
        Assert.Equal(theDistance, Count(theScreen, "sound: TileStop"));
        Assert.Contains("HintText: ---", theScreen);

    }

}
