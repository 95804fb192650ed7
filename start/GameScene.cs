// The start's scene: builds in code the objects that the game's scene holds, wires the UI events
// to the game's public methods, runs the frames, takes typed commands in place of the mouse and
// keyboard, and prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every object of the game's scene in code, keeping the parentless ones in itsRoots and the
/// named controls in itsControls, so that commands can find them by name. Do turns a typed command
/// into a call on a control or into input plus a frame, Command wraps it with Settle and then
/// Screen, and Screen reads the board from the tiles' transforms before printing the control tree.
/// RunFor is the only place that counts frames and latches the result picture. The constructor must
/// clear the loop first and call EngineLoop.Load only after everything is built.
/// </summary>
public class GameScene
{

    /// <summary>
    /// Every object made with no parent, in creation order; Print walks them in this order and
    /// hover searches them by name.
    /// </summary>
    private List<GameObject> itsRoots = new List<GameObject>();
    /// <summary>
    /// Keyed by name; a later control with the same name replaces the earlier one, and only these
    /// names can be pressed, toggled or slid.
    /// </summary>
    private Dictionary<string, GameObject> itsControls = new Dictionary<string, GameObject>();
    private GameObject itsMaster;
    private GameObject itsHelp;
    private GameObject itsSolverPanel;
    private SpriteRenderer itsResult;
    /// <summary>
    /// The result picture fades in and out between two screens, so any frame that shows it is
    /// latched here until Screen reports it.
    /// </summary>
    private bool isResultSeen;
    /// <summary>
    /// Frames and start time since the last command, for the frames-per-second line.
    /// </summary>
    private int itsFrames;
    private float itsSince;


    public GameScene()
    {

        // Every new GameObject joins the loop's scene list, so without this a previous scene's
        // objects would keep waking and updating.
        EngineLoop.Clear();

        Make("Main Camera", null, new Vector3(0, 0, -10)).AddComponent<Camera>();

        // prefabs, under an inactive holder so that they never wake
        Transform thePrefabs = Make("Prefabs", null, new Vector3()).transform;
        // Wake and Frame skip any object that is not active in the hierarchy, so these originals
        // never wake; their own flags stay true, so copies made from them wake once they stand as
        // roots.
        thePrefabs.gameObject.SetActive(false);
        GameObject theTile = Make("GameTile", thePrefabs, new Vector3());
        Make("TileFrame", theTile.transform, new Vector3()).AddComponent<SpriteRenderer>();
        Make("TileNumber", theTile.transform, new Vector3()).AddComponent<SpriteRenderer>();
        theTile.AddComponent<GameTileMotor>();
        GameObject theRotator = Make("GameRotator", thePrefabs, new Vector3());
        theRotator.AddComponent<GameRotatorMotor>();
        GameObject theButton = Make("TurnButton", thePrefabs, new Vector3());
        theButton.AddComponent<SpriteRenderer>();
        // Sized so the mouse point that click moves to lands inside it when MouseClickDispatcher
        // looks up the button under the mouse.
        theButton.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
        theButton.AddComponent<TurnButtonAction>();
        GameObject theGuide = Make("SolverGuide", thePrefabs, new Vector3());
        // Hidden until a hint shows it; Screen prints the hint guide line only while this renderer
        // is enabled.
        theGuide.AddComponent<SpriteRenderer>().enabled = false;
        theGuide.AddComponent<SolverGuideMotor>();

        itsMaster = Make("GameMaster", null, new Vector3());
        GameSpriteProvider theSprites = itsMaster.AddComponent<GameSpriteProvider>();
        theSprites.itsTexture = new Texture2D(1024, 1024);
        itsMaster.AddComponent<MouseClickDispatcher>();
        GameMasterController theMaster = itsMaster.AddComponent<GameMasterController>();
        theMaster.itsTilePrefab = theTile;
        theMaster.itsRotatorPrefab = theRotator;
        theMaster.itsButtonPrefab = theButton;
        theMaster.itsSolverGuidePrefab = theGuide;

        Control<SpriteRenderer>("Title", null).gameObject.AddComponent<TitleAction>().itsSpriteProvider = theSprites;
        itsResult = Control<SpriteRenderer>("Result", null);
        // The result starts hidden, and z of -1 puts it in front of the board.
        itsResult.enabled = false;
        itsResult.transform.position = new Vector3(0, 0, -1);
        theMaster.itsResultAction = itsResult.gameObject.AddComponent<ResultAction>();
        theMaster.itsResultAction.itsSpriteProvider = theSprites;
        GameObject theAudio = Make("Audio", null, new Vector3());
        theAudio.AddComponent<AudioSource>();
        AudioClipPlayer thePlayer = theAudio.AddComponent<AudioClipPlayer>();
        thePlayer.itsTileStopClip = new AudioClip { name = "TileStop" };
        thePlayer.itsResultClip = new AudioClip { name = "Result" };
        thePlayer.itsSolverClip = new AudioClip { name = "Solver" };
        thePlayer.itsTileStopVolume = thePlayer.itsResultVolume = thePlayer.itsSolverVolume = 1;

        Control<Button>("Shuffle", null).onClick.AddListener(theMaster.CommandShuffle);
        Control<Button>("Reset", null).onClick.AddListener(theMaster.CommandReset);
        Control<Button>("Help", null).onClick.AddListener(theMaster.CommandHelp);
        Control<Button>("Quit", null).onClick.AddListener(theMaster.CommandQuit);
        Control<Toggle>("Reverse", null).onValueChanged.AddListener(theMaster.SetReverse);
        theMaster.itsAnimationSlider = Control<Slider>("Speed", null);
        theMaster.itsAnimationSlider.maxValue = 10;
        theMaster.itsAnimationSlider.onValueChanged.AddListener(theMaster.SetTurnDelay);
        theMaster.itsHintToggle = Control<Toggle>("Hint", null);
        theMaster.itsHintToggle.onValueChanged.AddListener(theMaster.HintToggleChanged);
        // The hint toggle and its text start hidden, so hover and Print skip them until the game
        // shows them.
        theMaster.itsHintToggle.gameObject.SetActive(false);
        theMaster.itsHintText = Control<Text>("HintText", null);
        theMaster.itsHintText.gameObject.SetActive(false);

        itsHelp = Make("HelpPanel", null, new Vector3());
        HelpAction theHelp = theMaster.itsHelpAction = itsHelp.AddComponent<HelpAction>();
        theHelp.itsTextField = Control<Text>("HelpText", itsHelp.transform);
        theHelp.itsHelpSample = Control<Image>("Sample", itsHelp.transform);
        for (int i = 0; i < 4; i++)
        {
            // A copy for each pass: the lambda would otherwise capture the shared loop variable
            // and see 4 after the loop, making every page button call PageMove(4).
            int thePage = i;
            // Reads Help1 to Help4; a missing text file throws here and the scene is never built.
            theHelp.itsHelpText[i] = new TextAsset(ReadText("Help" + (i + 1)));
            theHelp.itsPageButton[i] = Switcher("Page" + (i + 1), itsHelp.transform, () => theHelp.PageMove(thePage));
        }
        Control<Button>("Close", itsHelp.transform).onClick.AddListener(theHelp.CloseHelp);
        itsHelp.SetActive(false);

        GameObject thePanel = itsSolverPanel = Make("SolverPanel", null, new Vector3());
        GameSolver theSolver = thePanel.AddComponent<GameSolver>();
        SolverController theSolverPanel = theMaster.itsSolver = thePanel.AddComponent<SolverController>();
        theSolverPanel.itsStartButton = Switcher("Start", thePanel.transform, theSolverPanel.SolverStart);
        theSolverPanel.itsCancelButton = Switcher("Cancel", thePanel.transform, theSolverPanel.SolverCancel);
        theSolverPanel.itsBgModeToggle = Control<Toggle>("Background", thePanel.transform).gameObject.AddComponent<UiToggleSwitcher>();
        theSolverPanel.itsProgressText = Control<Text>("ProgressText", thePanel.transform);
        theSolverPanel.itsProgressGuide1 = Make("ProgressGuide1", thePanel.transform, new Vector3());
        theSolverPanel.itsProgressSnail1 = Control<SpriteRenderer>("Snail1", theSolverPanel.itsProgressGuide1.transform).transform;
        theSolverPanel.itsProgressGuide1.SetActive(false);
        theSolverPanel.itsInfoText = Control<Text>("InfoText", thePanel.transform);
        for (int i = 0; i < 5; i++) theSolverPanel.itsInfoTextAsset[i] = new TextAsset(ReadText("Solver" + i));
        // Hidden after its children are built; SetActive(false) also stops coroutines of
        // behaviours it hides.
        thePanel.SetActive(false);
        // A root, not a child of the solver panel, so this guide can show while the panel is
        // hidden.
        theSolverPanel.itsProgressGuide2 = Make("ProgressGuide2", null, new Vector3());
        theSolverPanel.itsProgressSnail2 = Control<SpriteRenderer>("Snail2", theSolverPanel.itsProgressGuide2.transform).transform;
        theSolverPanel.itsProgressGuide2.SetActive(false);

        GameObject theSlowArea = Make("SlowArea", null, new Vector3(0, -2.5f, 0));
        // A 3 by 0.5 strip centred at y -2.5; hover SlowArea moves the mouse onto it, so the next
        // frame sends OnMouseEnter to its probe.
        theSlowArea.AddComponent<BoxCollider2D>().size = new Vector2(3, 0.5f);
        theSlowArea.AddComponent<SlowAreaProbe>().itsHost = theSolver;

        itsSince = Time.realtimeSinceStartup;
        // Load sets the loop's SynchronizationContext on this thread and wakes the active objects;
        // Settle(0) then runs at least one frame, so every Start runs before the first screen.
        EngineLoop.Load();
        Settle(0);

    }


    /// <summary>
    /// Does what a command asks, running one frame where a device's input must be seen, and
    /// returns false for a command it does not know.
    /// </summary>
    public bool Do(string theLine)
    {

        // For example "click 2 right" gives the words click, 2 and right; repeated spaces leave no
        // empty words.
        string[] theWords = theLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string theName = (1 < theWords.Length) ? theWords[1] : "";
        float theNumber;
        switch ((0 < theWords.Length) ? theWords[0] : "")
        {
            case "click":
                // An unknown button number returns false before any input or frame.
                Transform theButton = itsMaster.transform.Find("TurnButton_" + theName);
                if (null == theButton) return false;
                Input.MoveMouse(Camera.main.WorldToScreenPoint(theButton.position));
                // Only a third word "right" gives button 1; anything else is the left button 0.
                Input.PressMouseButton((2 < theWords.Length && "right" == theWords[2]) ? 1 : 0);
                // One frame here, so MouseClickDispatcher's Update sees the press in the same
                // frame it is made.
                EngineLoop.Frame();
                return true;
            case "press":
                Button thePressed = Find<Button>(theName);
                // A hidden or disabled button is not clicked, yet the command still counts as
                // known when the button exists.
                if (IsUsable(thePressed)) thePressed.onClick.Invoke();
                return null != thePressed;
            case "toggle":
                Toggle theToggle = Find<Toggle>(theName);
                if (IsUsable(theToggle)) theToggle.isOn = !theToggle.isOn;
                return null != theToggle;
            case "slide":
                // Always the Speed slider, whatever the name word holds; the value is parsed first
                // and an unusable slider leaves it as it was.
                Slider theSlider = Find<Slider>("Speed");
                if (!float.TryParse(theName, out theNumber)) return false;
                if (IsUsable(theSlider)) theSlider.value = theNumber;
                return true;
            case "keys":
                // Every key is checked before any is pressed, so one bad name presses none; with
                // no keys at all, All is true and only an empty frame runs.
                if (!theWords.Skip(1).All(theKey => Enum.TryParse(theKey, out KeyCode _))) return false;
                Input.PressKeys(theWords.Skip(1).Select(Enum.Parse<KeyCode>));
                EngineLoop.Frame();
                return true;
            case "hover":
                GameObject theTarget = itsRoots.Find(theRoot => theRoot.name == theName);
                if (null == theTarget && "none" != theName) return false;
                // Only root objects can be hovered; none moves the mouse far off at (-1000, -1000)
                // so nothing is under it, and the enter or exit message comes with the next frame,
                // which Settle runs.
                Input.MoveMouse((null == theTarget) ? new Vector3(-1000, -1000, 0) : Camera.main.WorldToScreenPoint(theTarget.transform.position));
                return true;
            case "wait":
                if (!float.TryParse(theName, out theNumber)) return false;
                // Command then adds its own Settle, so "wait 1" runs at least 1.3 seconds.
                RunFor(theNumber);
                return true;
        }
        return false;

    }


    /// <summary>
    /// Does the command, lets the game settle, and returns the screen.
    /// </summary>
    public string Command(string theLine)
    {

        itsFrames = 0;
        itsSince = Time.realtimeSinceStartup;
        // An unknown command runs no frames and prints the usage in place of the screen.
        if (!Do(theLine)) return "? commands: click N [right], press NAME, toggle NAME, slide V, keys K..., hover NAME|none, wait SECONDS\n";
        Settle(0.3f);
        return Screen();

    }


    /// <summary>
    /// Runs frames for at least theMinimum seconds, then until the game settles (a minute at most):
    /// until every coroutine that runs waits on the user or on a long search.
    /// </summary>
    public void Settle(float theMinimum)
    {

        // The minute counts from the call, the minimum included.
        float theEnd = Time.realtimeSinceStartup + 60;
        // After the minimum it steps 0.05 seconds at a time; an empty list counts as settled,
        // since TrueForAll is true on no items.
        RunFor(theMinimum);
        while (!EngineLoop.isQuitting && Time.realtimeSinceStartup < theEnd && !EngineLoop.Running().TrueForAll(IsWaiting)) RunFor(0.05f);

    }


    /// <summary>
    /// Item1 is the coroutine's name, Item2 whether it waits on a WaitForSeconds.
    /// </summary>
    private bool IsWaiting((string, bool) theRoutine)
    {

        switch (theRoutine.Item1)
        {
            case "SolveSequence":
            case "AutoCloseSequence":
                return true;
            // Help counts as waiting only while its panel is open.
            case "HelpSequence":
                return itsHelp.activeSelf;
            case "SolverStartTest":
                // polls the keys each frame, or each second while the solver panel shows
                return itsSolverPanel.activeSelf || !theRoutine.Item2;
        }
        // Any other coroutine, such as a running animation, keeps Settle going.
        return false;

    }


    /// <summary>
    /// Runs the frames in real time, about a hundred a second where the game lets it.
    /// </summary>
    public void RunFor(float theSeconds)
    {

        // The do-while runs at least one frame even for zero seconds; the 10 ms sleep holds it
        // near a hundred frames a second.
        float theEnd = Time.realtimeSinceStartup + theSeconds;
        do
        {
            EngineLoop.Frame();
            itsFrames++;
            isResultSeen |= itsResult.enabled;
            Thread.Sleep(10);
        } while (!EngineLoop.isQuitting && Time.realtimeSinceStartup < theEnd);

    }


    /// <summary>
    /// The board read from the tiles' transforms (tile number/quarter turns clockwise, a cell
    /// each), then what shows on the screen.
    /// </summary>
    public string Screen()
    {

        StringBuilder theScreen = new StringBuilder("board:\n");
        string[] theCells = new string[9];
        for (int i = 1; i <= 9; i++)
        {
            Transform theTile = itsMaster.transform.Find("GameTile_" + i);
            // Tiles stand at x and y from -1 to 1, so cell = (1 - y) * 3 + x + 1: (-1, 1) is cell
            // 0 at the top left, (1, -1) is cell 8. This expects GameTile_1 to GameTile_9 under
            // GameMaster, read after the board settles.
            int theCell = (1 - Mathf.RoundToInt(theTile.position.y)) * 3 + Mathf.RoundToInt(theTile.position.x) + 1;
            // eulerAngles.z is counterclockwise in 0 to 360, so z = 270 gives -3, then -3 % 4 =
            // -3, plus 4 and % 4 gives 1 quarter turn clockwise.
            theCells[theCell] = i + "/" + (Mathf.RoundToInt(-theTile.eulerAngles.z / 90) % 4 + 4) % 4;
        }
        for (int i = 0; i < 9; i += 3) theScreen.AppendLine("  " + string.Join("  ", theCells, i, 3));

        // Buttons 0 to 3 in order; a flipped sprite means the reversed turn.
        theScreen.AppendLine("turn buttons: " + string.Join(" ", Enumerable.Range(0, 4).Select(i => itsMaster.transform.Find("TurnButton_" + i).GetComponent<SpriteRenderer>().flipX ? "reversed" : "normal")));
        Transform theGuide = itsMaster.transform.Find("SolverGuide");
        if (theGuide.GetComponent<SpriteRenderer>().enabled)
        {
            // Right adds 1 and lower adds 2, matching the turn buttons' corners: a guide at (0.5,
            // -0.5) is corner 3.
            theScreen.AppendLine("hint guide: corner " + ((0 < theGuide.position.x ? 1 : 0) + (theGuide.position.y < 0 ? 2 : 0)));
        }
        if (isResultSeen) theScreen.AppendLine("Result (faded in and out)");
        // Cleared once printed, so each screen reports only what showed since the one before.
        isResultSeen = false;

        foreach (GameObject theRoot in itsRoots) Print(theRoot, "", theScreen);
        // Frames divided by the seconds since itsSince, which Command resets.
        theScreen.AppendLine("frames per second: " + (itsFrames / (Time.realtimeSinceStartup - itsSince)).ToString("0.0"));
        return theScreen.ToString();

    }


    private void Print(GameObject theObject, string theIndent, StringBuilder theScreen)
    {

        // An inactive object hides its whole subtree; GameMaster's board is printed above, Prefabs
        // never shows and Result has its own line.
        if (!theObject.activeSelf || theObject == itsMaster || theObject.name == "Prefabs" || theObject.name == "Result") return;
        // Marked disabled only when the object has a Selectable that is not interactable.
        string theDisabled = (theObject.GetComponent<Selectable>()?.interactable == false) ? " (disabled)" : "";
        Text theText = theObject.GetComponent<Text>();
        Transform theTransform = theObject.transform;
        // Empty texts print nothing; trailing line breaks are trimmed so each text stays on one
        // entry.
        if (null != theText && "" != theText.text) theScreen.AppendLine(theIndent + theObject.name + ": " + theText.text.TrimEnd());
        if (null != theObject.GetComponent<Button>()) theScreen.AppendLine(theIndent + "[" + theObject.name + "]" + theDisabled);
        if (null != theObject.GetComponent<Toggle>()) theScreen.AppendLine(theIndent + (theObject.GetComponent<Toggle>().isOn ? "[x] " : "[ ] ") + theObject.name + theDisabled);
        if (null != theObject.GetComponent<Slider>()) theScreen.AppendLine(theIndent + theObject.name + ": " + theObject.GetComponent<Slider>().value);
        if (true == theObject.GetComponent<Image>()?.enabled) theScreen.AppendLine(theIndent + theObject.name + " (picture)");
        // A child sprite shows its local x, so a guide's moving sprite shows how far it has gone;
        // a root sprite prints its name alone.
        if (true == theObject.GetComponent<SpriteRenderer>()?.enabled) theScreen.AppendLine(theIndent + theObject.name + ((null == theTransform.parent) ? "" : " at " + theTransform.localPosition.x));
        if (0 < theObject.transform.childCount) theScreen.AppendLine(theIndent + theObject.name + ":");
        for (int i = 0; i < theTransform.childCount; i++) Print(theTransform.GetChild(i).gameObject, theIndent + "  ", theScreen);

    }


    private T Find<T>(string theName)
    {

        // Null for an unknown name or when the object lacks that component.
        return itsControls.TryGetValue(theName, out GameObject theObject) ? theObject.GetComponent<T>() : default;

    }


    /// <summary>
    /// A pointer reaches only a control that shows and is interactable.
    /// </summary>
    private static bool IsUsable(Selectable theControl)
    {

        return null != theControl && theControl.interactable && theControl.gameObject.activeInHierarchy;

    }


    private GameObject Make(string theName, Transform theParent, Vector3 thePosition)
    {

        GameObject theObject = new GameObject(theName);
        // The parent is set before the position, so thePosition is local to the parent.
        theObject.transform.parent = theParent;
        theObject.transform.localPosition = thePosition;
        if (null == theParent) itsRoots.Add(theObject);
        return theObject;

    }


    private T Control<T>(string theName, Transform theParent) where T : Component, new()
    {

        GameObject theObject = Make(theName, theParent, new Vector3());
        // Registers the name for press, toggle, slide and Find.
        itsControls[theName] = theObject;
        return theObject.AddComponent<T>();

    }


    private UiButtonSwitcher Switcher(string theName, Transform theParent, Action theClick)
    {

        Button theButton = Control<Button>(theName, theParent);
        // The click goes in as a listener, and the returned switcher is what the game uses to
        // enable or disable the button.
        theButton.onClick.AddListener(theClick);
        return theButton.gameObject.AddComponent<UiButtonSwitcher>();

    }


    private static string ReadText(string theName)
    {

        // The texts lie in a Texts folder beside the program, as Help1.txt or Solver0.txt.
        return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Texts", theName + ".txt"));

    }

}
