/// <summary>
/// GameMasterController.cs
/// 
/// operation for entire gameplay
/// 
/// <item>create gametile instance</item>
/// <item>set each tile id, position</item>
/// <item>control each tile movement for Turn function</item>
/// <item>manage "tileTable" and "rotationTable" to check completion</item>
/// <item>close state "isBusy" while playing shuffle sequence, to ignore user clicking</item>
/// 
/// </summary>
using UnityEngine;
using System.Collections;
using System;	// for Action
using UnityEngine.UI;

/// <summary>
/// Keeps the board as two nine-entry tables indexed by board position. itsTileTable holds which
/// tile sits at each position, and itsRotationTable holds that tile's quarter-turn count from 0 to
/// 3. Every Command method does nothing while isBusy is set, and each sequence it starts holds
/// isBusy until it finishes.
/// </summary>
public class GameMasterController : MonoBehaviour {
	public GameObject itsTilePrefab;
	public GameObject itsRotatorPrefab;
	public GameObject itsButtonPrefab;
	public GameObject itsSolverGuidePrefab;
	public ResultAction itsResultAction;
	public SolverController itsSolver;
	public HelpAction itsHelpAction;
	public Slider itsAnimationSlider;
	public Toggle itsHintToggle;
	public Text itsHintText;

	Transform itsTransform;
	MouseClickDispatcher itsMouseDispatcher;
	GameTileMotor[] itsGameTiles = new GameTileMotor[9];
	GameRotatorMotor[] itsGameRotators = new GameRotatorMotor[4];
	TurnButtonAction[] itsTurnButtons = new TurnButtonAction[4];
	Transform[] itsTargets = new Transform[4];
	SolverGuideMotor itsSolverGuide;
	/// <summary>
	/// A value of 0 skips every rotator and tile animation, so turns just snap. itsTurnTime is
	/// delay times 0.05, so the default 5 gives 0.25 seconds per animated turn.
	/// </summary>
	int itsTurnDelay = 5;	// 0 .. 10
	float itsTurnTime = 0.25f;	// 0,(0.05 .. 0.5)
	int[] itsTileTable = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
	int[] itsRotationTable = new int[9];
	/// <summary>
	/// Starts true so that commands arriving before Start has restored the board are ignored.
	/// </summary>
	bool isBusy = true;
	/// <summary>
	/// CommandTurn or ResetSequence2 writes these just before starting a turn sequence, which reads
	/// them. They must not change while a turn is running.
	/// </summary>
	int itsPivot;
	int itsTarget0;
	int itsTarget1;
	int itsTarget2;
	int itsTarget3;
	/// <summary>
	/// Holds the top-left board position of the two-by-two block turned by each pivot id 0 to 3.
	/// Adding 0, 1, 4 and 3 to that position walks the block clockwise.
	/// </summary>
	readonly int[] itsOffsetTable = { 0, 1, 3, 4 };
	bool isReverse;
	bool isSolverOpen;	// true: showing solver
	bool isSolverReady;	// true: connect solver
	/// <summary>
	/// Indexed by the solver's best move. Values 0 to 3 are left turns of pivot best%4, and 4 to 7
	/// are right turns.
	/// </summary>
	readonly string[] itsHintString = { "L0", "L1", "L2", "L3", "R0", "R1", "R2", "R3" };

	void Awake() {
		itsTransform = transform;
		itsMouseDispatcher = GetComponent<MouseClickDispatcher>();
		Sprite theTileFrame = GetComponent<GameSpriteProvider>().GetTileFrame();
		Sprite theTileNumber;
		Sprite theTurnButton = GetComponent<GameSpriteProvider>().GetTurnButton();
		Sprite theSolverGuide = GetComponent<GameSpriteProvider>().GetSolverGuide();

		// set animation start value
		itsTurnDelay = Mathf.Clamp(PlayerPrefs.GetInt("UserPrefs_Animation", itsTurnDelay), 0, 10);
		itsTurnTime = itsTurnDelay * 0.05f;

		// set slider value (order is reversed)
		itsAnimationSlider.SetValueWithoutNotify(10- itsTurnDelay);	// cannnot "itsAnimationSlider.value"

		// instantiate gametiles and call SetUp
		GameObject theTile;
		for(int i = 0; i < 9; i++) {
			theTileNumber = GetComponent<GameSpriteProvider>().GetTileNumber(i);
			theTile = Instantiate(itsTilePrefab);
			theTile.name = "GameTile_" + (i + 1).ToString("D1");
			theTile.transform.parent = itsTransform;
			theTile.transform.Find("TileFrame").GetComponent<SpriteRenderer>().sprite = theTileFrame;
			theTile.transform.Find("TileNumber").GetComponent<SpriteRenderer>().sprite = theTileNumber;
			itsGameTiles[i] = theTile.GetComponent<GameTileMotor>();
			itsGameTiles[i].SetUp(i);
		}

		// instantiate gamerotators and call SetUp
		GameObject theRotator;
		for(int i = 0; i < 4; i++) {
			theRotator = Instantiate(itsRotatorPrefab);
			theRotator.name = "GameRotator_" + i.ToString("D1");
			theRotator.transform.parent = itsTransform;
			itsGameRotators[i] = theRotator.GetComponent<GameRotatorMotor>();
			itsGameRotators[i].SetUp(i);
		}

		// instantiate turnbuttons and call SetUp
		GameObject theButton;
		for(int i = 0; i < 4; i++) {
			theButton = Instantiate(itsButtonPrefab);
			theButton.name = "TurnButton_" + i.ToString("D1");
			theButton.transform.parent = itsTransform;
			itsTurnButtons[i] = theButton.GetComponent<TurnButtonAction>();
			itsTurnButtons[i].SetUp(this, i, theTurnButton);
		}

		// prepare dummy for hint
		GameObject theGuide = Instantiate(itsSolverGuidePrefab);
		theGuide.name = "SolverGuide";
		theGuide.transform.parent = itsTransform;
		itsSolverGuide = theGuide.GetComponent<SolverGuideMotor>();
		itsSolverGuide.SetUp(theSolverGuide);
	}

	void Start() {
		// start offline
		int theStatus1 = PlayerPrefs.GetInt("UserPrefs_Status1", -1);
		int theStatus2 = PlayerPrefs.GetInt("UserPrefs_Status2", -1);
		if(0 <= theStatus1 && 0 <= theStatus2) {
			// Decodes the two nine-digit numbers written by SettleStatus, one digit per position,
			// from the last position back to the first. For example, the solved tile key 12345678
			// has lost its leading zero. It puts 8 at position 8 down to 1 at position 1, and the
			// exhausted value 0 fills position 0.
			for(int i = 8; 0 <= i; i--) {
				itsTileTable[i] = theStatus1 % 10;
				itsRotationTable[i] = theStatus2 % 10;
				theStatus1 /= 10;
				theStatus2 /= 10;
			}
			// Moves each tile to the position the restored table gives it. With no saved status
			// (the default -1), the identity tables stay.
			for(int i = 0; i < 9; i++) {
				itsGameTiles[itsTileTable[i]].MovePosition(i, itsRotationTable[i]);
			}
		}

		// enable mouse control
		itsMouseDispatcher.SetActive(true);

		// clear "isBusy" state
		isBusy = false;

		// for secret debug command
		StartCoroutine("SolverStartTest");
	}

	IEnumerator SolverStartTest() {
		bool theStartFlag = true;
		yield return new WaitForSeconds(0.5f);
		while(true) {
			// Polls every frame for Return pressed while S and L are held. A press is ignored
			// while any sequence holds isBusy.
			if(
				(Input.GetKeyDown(KeyCode.Return) &&
				Input.GetKey(KeyCode.S) &&
				Input.GetKey(KeyCode.L)) &&
				!isBusy	// while solver open
			) {
				// activate solver
				if(theStartFlag) {
					itsSolver.SetDelegate(new Action(OnSolverReady), new Action(OnSolverClosed));
				}
				// isBusy stays set for as long as the solver is open, blocking every command.
				// isSolverOpen is checked only once a second, so commands can stay blocked up to a
				// second after OnSolverClosed.
				isBusy = true;
				itsSolver.WakeUp();
				isSolverOpen = true;
				while(isSolverOpen) {
					yield return new WaitForSeconds(1.0f);
				}
				isBusy = false;
				yield return null;
			} else {
				yield return null;
			}
		}
	}

	void OnSolverReady() {
		isSolverReady = true;
		itsHintToggle.gameObject.SetActive(true);
		itsHintText.gameObject.SetActive(true);
		// Once the solver is ready, resets go through ResetSequence2. This call fills in the hint
		// for the current board without saving.
		SettleStatus(false);
	}

	void OnSolverClosed() {
		isSolverOpen = false;
	}

	public void CommandTurn(int theId, int theButton) {
		if(!isBusy) {
			itsPivot = theId;
			// Example: pivot 1 has base 1, giving targets 1, 2, 5 and 4. That is the block's
			// top-left, top-right, bottom-right and bottom-left.
			itsTarget0 = (itsOffsetTable[theId] + itsOffsetTable[0]);
			itsTarget1 = (itsOffsetTable[theId] + itsOffsetTable[1]);
			itsTarget2 = (itsOffsetTable[theId] + itsOffsetTable[3]);
			itsTarget3 = (itsOffsetTable[theId] + itsOffsetTable[2]);
			// Button 0 turns right unless isReverse is set. Any other button id turns left, and
			// isReverse swaps the two.
			if((theButton == 0) != isReverse) {
				StartCoroutine("TurnRightSequence");
			} else {
				StartCoroutine("TurnLeftSequence");
			}
		}
	}

	IEnumerator TurnRightSequence() {
		// This is false when ResetSequence2 yields this sequence. ResetSequence2 already holds
		// isBusy and has the mouse disabled, so this sequence leaves both for it to restore.
		bool theBusyFlag = !isBusy;
		if(theBusyFlag) {
			isBusy = true;
			itsMouseDispatcher.SetActive(false);
		}

		yield return new WaitForSeconds(0.05f);

		if(0 < itsTurnDelay) {
			// turn 4 tiles
			itsTargets[0] = itsGameTiles[itsTileTable[itsTarget0]].transform;
			itsTargets[1] = itsGameTiles[itsTileTable[itsTarget1]].transform;
			itsTargets[2] = itsGameTiles[itsTileTable[itsTarget2]].transform;
			itsTargets[3] = itsGameTiles[itsTileTable[itsTarget3]].transform;
			itsGameRotators[itsPivot].TurnRight(itsTargets, itsTurnTime);
			// Waits until the rotator has finished and returned the four tiles to this object.
			yield return new WaitWhile(() => itsGameRotators[itsPivot].RefBusy());
		}

		// update position table
		int thePosition = itsTileTable[itsTarget3];
		itsTileTable[itsTarget3] = itsTileTable[itsTarget2];
		itsTileTable[itsTarget2] = itsTileTable[itsTarget1];
		itsTileTable[itsTarget1] = itsTileTable[itsTarget0];
		itsTileTable[itsTarget0] = thePosition;

		// update rotation table : index start from big
		thePosition = (itsRotationTable[itsTarget3] + 1) % 4;
		itsRotationTable[itsTarget3] = (itsRotationTable[itsTarget2] + 1) % 4;
		itsRotationTable[itsTarget2] = (itsRotationTable[itsTarget1] + 1) % 4;
		itsRotationTable[itsTarget1] = (itsRotationTable[itsTarget0] + 1) % 4;
		itsRotationTable[itsTarget0] = thePosition;

		// set tile position without delay
		itsGameTiles[itsTileTable[itsTarget0]].MovePosition(itsTarget0, itsRotationTable[itsTarget0]);
		itsGameTiles[itsTileTable[itsTarget1]].MovePosition(itsTarget1, itsRotationTable[itsTarget1]);
		itsGameTiles[itsTileTable[itsTarget3]].MovePosition(itsTarget3, itsRotationTable[itsTarget3]);
		itsGameTiles[itsTileTable[itsTarget2]].MovePosition(itsTarget2, itsRotationTable[itsTarget2]);

		AudioClipPlayer.PlayTileStop();

		yield return new WaitForSeconds(0.05f);	// wait for user perception

		// check completion to show final dialog
		TestStatus();

		SettleStatus(true);

		if(theBusyFlag) {
			itsMouseDispatcher.SetActive(true);
			isBusy = false;
		}
	}

	IEnumerator TurnLeftSequence() {
		bool theBusyFlag = !isBusy;
		if(theBusyFlag) {
			isBusy = true;
			itsMouseDispatcher.SetActive(false);
		}

		yield return new WaitForSeconds(0.05f);

		if(0 < itsTurnDelay) {
			// turn 4 tiles
			itsTargets[0] = itsGameTiles[itsTileTable[itsTarget0]].transform;
			itsTargets[1] = itsGameTiles[itsTileTable[itsTarget1]].transform;
			itsTargets[2] = itsGameTiles[itsTileTable[itsTarget2]].transform;
			itsTargets[3] = itsGameTiles[itsTileTable[itsTarget3]].transform;
			itsGameRotators[itsPivot].TurnLeft(itsTargets, itsTurnTime);
			yield return new WaitWhile(() => itsGameRotators[itsPivot].RefBusy());
		}

		// update position table
		int thePosition = itsTileTable[itsTarget0];
		itsTileTable[itsTarget0] = itsTileTable[itsTarget1];
		itsTileTable[itsTarget1] = itsTileTable[itsTarget2];
		itsTileTable[itsTarget2] = itsTileTable[itsTarget3];
		itsTileTable[itsTarget3] = thePosition;

		// update rotation table : index start from big
		thePosition = (itsRotationTable[itsTarget0] + 3) % 4;
		itsRotationTable[itsTarget0] = (itsRotationTable[itsTarget1] + 3) % 4;
		itsRotationTable[itsTarget1] = (itsRotationTable[itsTarget2] + 3) % 4;
		itsRotationTable[itsTarget2] = (itsRotationTable[itsTarget3] + 3) % 4;
		itsRotationTable[itsTarget3] = thePosition;

		// set tile position without delay
		itsGameTiles[itsTileTable[itsTarget0]].MovePosition(itsTarget0, itsRotationTable[itsTarget0]);
		itsGameTiles[itsTileTable[itsTarget1]].MovePosition(itsTarget1, itsRotationTable[itsTarget1]);
		itsGameTiles[itsTileTable[itsTarget3]].MovePosition(itsTarget3, itsRotationTable[itsTarget3]);
		itsGameTiles[itsTileTable[itsTarget2]].MovePosition(itsTarget2, itsRotationTable[itsTarget2]);

		AudioClipPlayer.PlayTileStop();

		yield return new WaitForSeconds(0.05f);	// wait for user perception

		// check completion to show final dialog
		TestStatus();

		SettleStatus(true);

		if(theBusyFlag) {
			itsMouseDispatcher.SetActive(true);
			isBusy = false;
		}
	}

	void TestStatus() {
		bool isSuccess = true;
		for(int i = 0; i < 9; i++){
			// The board counts as solved only when every position i holds tile i at rotation 0.
			if(itsTileTable[i] != i || itsRotationTable[i] != 0) {
				isSuccess = false;
			}
		}
		if(isSuccess) {
			itsResultAction.ShowResult();
		}
	}

	public void CommandShuffle() {
		if(!isBusy) {
			StartCoroutine("ShuffleSequence");
		}
	}

	IEnumerator ShuffleSequence() {
		isBusy = true;
		itsMouseDispatcher.SetActive(false);

		yield return new WaitForSeconds(0.1f);

		int thePosition;
		int thePivot = 0;

		// update position table randomly(30 times)
		for(int i = 0; i < 30; i++) {
			// The integer overload of Random.Range excludes 4, so the block base is one of 0, 1, 3
			// or 4.
			thePivot = itsOffsetTable[UnityEngine.Random.Range(0, 4)];
			// This is the same permutation and +1 rotation as TurnRightSequence on that block. The
			// shuffle is therefore 30 random right turns applied only to the tables.
			thePosition = itsTileTable[3 + thePivot];
			itsTileTable[3 + thePivot] = itsTileTable[4 + thePivot];
			itsTileTable[4 + thePivot] = itsTileTable[1 + thePivot];
			itsTileTable[1 + thePivot] = itsTileTable[0 + thePivot];
			itsTileTable[0 + thePivot] = thePosition;
			// update rotation table : index start from big
			thePosition = (itsRotationTable[3 + thePivot] + 1) % 4;
			itsRotationTable[3 + thePivot] = (itsRotationTable[4 + thePivot] + 1) % 4;
			itsRotationTable[4 + thePivot] = (itsRotationTable[1 + thePivot] + 1) % 4;
			itsRotationTable[1 + thePivot] = (itsRotationTable[0 + thePivot] + 1) % 4;
			itsRotationTable[0 + thePivot] = thePosition;
		}

		if(0 < itsTurnDelay) {
			bool theBusyFlag = true;
			for(int i = 0; i < 9; i++) {
				// Tiles glide straight from their old slots to their final ones through
				// MoveAnimation, not through the rotators.
				itsGameTiles[itsTileTable[i]].MoveAnimation(i, itsRotationTable[i], itsTurnTime);
			}
			// wait until all tile movement stopped
			while(theBusyFlag) {
				theBusyFlag = false;
				for(int i = 0; i < 9; i++) {
					if(itsGameTiles[i].RefBusy()) {
						theBusyFlag = true;
						break;
					}
				}
				yield return null;
			}
		}
		// move tile position without delay
		for(int i = 0; i < 9; i++) {
			itsGameTiles[itsTileTable[i]].MovePosition(i, itsRotationTable[i]);
		}

		AudioClipPlayer.PlayTileStop();

		yield return new WaitForSeconds(0.1f);

		itsMouseDispatcher.SetActive(true);
		SettleStatus(true);
		isBusy = false;
	}

	public void CommandReset() {
		if(!isBusy) {
			// Once the solver is ready, a reset replays the solver's moves instead of jumping
			// straight to the solved tables.
			StartCoroutine(isSolverReady ? "ResetSequence2" : "ResetSequence1");
		}
	}

	IEnumerator ResetSequence1() {
		isBusy = true;
		itsMouseDispatcher.SetActive(false);

		yield return new WaitForSeconds(0.1f);

		for(int i = 0; i < 9; i++) {
			// Writes the solved tables first; the loops below then move every tile to match.
			itsTileTable[i] = i;
			itsRotationTable[i] = 0;
		}

		if(0 < itsTurnDelay) {
			bool theBusyFlag = true;
			for(int i = 0; i < 9; i++) {
				itsGameTiles[itsTileTable[i]].MoveAnimation(i, itsRotationTable[i], itsTurnTime);
			}
			// wait until all tile movement stopped
			while(theBusyFlag) {
				theBusyFlag = false;
				for(int i = 0; i < 9; i++) {
					if(itsGameTiles[i].RefBusy()) {
						theBusyFlag = true;
						break;
					}
				}
				yield return null;
			}
		}
		// move tile position without delay
		for(int i = 0; i < 9; i++) {
			itsGameTiles[itsTileTable[i]].MovePosition(i, itsRotationTable[i]);
		}

		AudioClipPlayer.PlayTileStop();

		yield return new WaitForSeconds(0.1f);

		itsMouseDispatcher.SetActive(true);
		SettleStatus(true);
		isBusy = false;
	}

	IEnumerator ResetSequence2() {
		isBusy = true;
		itsMouseDispatcher.SetActive(false);

		yield return new WaitForSeconds(0.1f);

		// Counts j from 15 down to 1 and takes the solver's move only when the reported distance
		// equals j, so it takes at most one move per pass. A board at distance 4 idles until j
		// reaches 4. A board reported farther than 15 is left unchanged.
		for(int j = 15; 0 < j; j--) {
			int theTileKey = 0;
			int theRotationKey = 0;
			for(int i = 0; i < 9; i++) {
				// Uses the same digit encoding as SettleStatus, rebuilt each pass because the last
				// move changed the tables.
				theTileKey = theTileKey * 10 + itsTileTable[i];
				theRotationKey = theRotationKey * 10 + itsRotationTable[i];
			}
			var (dist, best) = itsSolver.FindPath(theTileKey, theRotationKey);
			if(dist == j) {
				itsPivot = best % 4;
				itsTarget0 = (itsOffsetTable[itsPivot] + itsOffsetTable[0]);
				itsTarget1 = (itsOffsetTable[itsPivot] + itsOffsetTable[1]);
				itsTarget2 = (itsOffsetTable[itsPivot] + itsOffsetTable[3]);
				itsTarget3 = (itsOffsetTable[itsPivot] + itsOffsetTable[2]);
				if(4 <= best) {
					// The nested turn sees isBusy already set and leaves the lock alone. It still
					// runs TestStatus and SettleStatus(true), so each move is saved, and reaching
					// the solved board shows the result.
					yield return TurnRightSequence();
				} else {
					yield return TurnLeftSequence();
				}
			}
		}
		yield return null;

		yield return new WaitForSeconds(0.1f);

		itsMouseDispatcher.SetActive(true);
		isBusy = false;
	}

	void SettleStatus(bool theSaveFlag) {
		int theTileKey = 0;
		int theRotationKey = 0;
		for(int i = 0; i < 9; i++) {
			// Packs each table into a decimal number, with position 0 as the leading digit. Digits
			// stay 0 to 8, so the largest tile key, 876543210, fits in an int. For example, the
			// solved board gives tile key 12345678 and rotation key 0.
			theTileKey = theTileKey * 10 + itsTileTable[i];
			theRotationKey = theRotationKey * 10 + itsRotationTable[i];
		}
		if(theSaveFlag) {
			PlayerPrefs.SetInt("UserPrefs_Status1", theTileKey);
			PlayerPrefs.SetInt("UserPrefs_Status2", theRotationKey);
		}
		if(isSolverReady) {
			// test steps to solve
			if(itsHintToggle.isOn) {
				// The hint only updates while the toggle is on. HintToggleChanged clears it when
				// the toggle turns off.
				var (dist, best) = itsSolver.FindPath(theTileKey, theRotationKey);
				string s;
				if(0 < dist) {
					// Example: dist 3 and best 5 produce "3R1", and the guide is given move 5.
					s = dist.ToString() + itsHintString[best];
					itsSolverGuide.SetStatus(best);
				} else {
					// A distance of 0 shows "---". A negative distance shows "?" and sets the
					// guide to -1.
					s = (dist == 0) ? "---" : "?";
					itsSolverGuide.SetStatus(-1);
				}
				itsHintText.text = s;
			}
		}
	}

	public void HintToggleChanged(bool theValue) {
		if(!theValue) {
			itsHintText.text = "";
			itsSolverGuide.SetStatus(-1);
		}
		SettleStatus(false);
	}

	public void CommandHelp() {
		if(!isBusy) {
			StartCoroutine("HelpSequence");
		}
	}

	IEnumerator HelpSequence() {
		// Unlike the other sequences, this one leaves mouse input enabled. Only isBusy blocks
		// commands while help is open.
		isBusy = true;
		yield return new WaitForSeconds(0.1f);
		itsHelpAction.OpenHelp();
		// Polling for the help action being busy starts only one second after OpenHelp.
		yield return new WaitForSeconds(1.0f);
		while(itsHelpAction.RefBusy()) {
			yield return new WaitForSeconds(0.1f);
		}
		yield return new WaitForSeconds(0.1f);
		isBusy = false;
	}

	public void CommandQuit() {
		if(!isBusy) {
			StartCoroutine("QuitSequence");
		}
	}

	IEnumerator QuitSequence() {
		// This sequence never clears isBusy, so once it starts every command stays ignored.
		isBusy = true;
		itsMouseDispatcher.SetActive(false);

		yield return new WaitForSeconds(0.25f);
		// loading and quit state is different
		if(Application.isEditor) {
			print("QUIT");
		} else {
			Application.Quit();
		}
	}

	public void SetReverse(bool theValue) {
		isReverse = theValue;
		for(int i = 0; i < 4; i++){
			// The turn buttons need the flag too, because CommandTurn reads it to map each button
			// to a direction.
			itsTurnButtons[i].SetReverse(isReverse);
		}
	}

	public void SetTurnDelay(float theValue) {
		// This is the inverse of the slider mapping in Awake and is not clamped here. Slider 7
		// gives delay 3, which is 0.15 seconds per turn. The value is saved for the next Awake.
		itsTurnDelay = 10- Mathf.RoundToInt(theValue);
		itsTurnTime = itsTurnDelay * 0.05f;
		PlayerPrefs.SetInt("UserPrefs_Animation", itsTurnDelay);
	}
}
