/// <summary>
/// TurnButtonAction.cs
/// 
/// attach this script to "TurnButton" prefab
/// 
/// </summary>
using UnityEngine;

public class TurnButtonAction : MonoBehaviour {
	GameMasterController itsMaster;
	SpriteRenderer itsRenderer;
	int itsButtonId;

	void Awake() {
		itsRenderer = GetComponent<SpriteRenderer>();
	}

	public void SetUp(GameMasterController theMaster, int theId, Sprite theSprite) {
		itsMaster = theMaster;
		itsButtonId = theId;
		itsRenderer.sprite = theSprite;
		// Stands at the corner of block theId, where its rotator turns, in front of the tiles.
		transform.position = new Vector3(itsButtonId % 2 - 0.5f, 0.5f - itsButtonId / 2, -0.2f);
	}

	public void SetReverse(bool theValue) {
		// the flipped sprite shows the other turn direction
		itsRenderer.flipX = theValue;
	}

	public void Click(int theButton) {
		itsMaster.CommandTurn(itsButtonId, theButton);
	}
}
