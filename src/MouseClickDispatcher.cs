/// <summary>
/// MouseClickDispatcher.cs
/// 
/// attach this script to "GameMaster"
/// 
/// </summary>
using UnityEngine;

/// <summary>
/// Hands a left or right mouse press to the turn button under the mouse, while set active.
/// </summary>
public class MouseClickDispatcher : MonoBehaviour {
	bool isActive;

	public void SetActive(bool theValue) {
		isActive = theValue;
	}

	void Update() {
		if(isActive) {
			// 0: left button, 1: right button
			for(int i = 0; i < 2; i++) {
				if(Input.GetMouseButtonDown(i)) {
					Collider2D theCollider = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
					TurnButtonAction theButton = (theCollider != null) ? theCollider.GetComponent<TurnButtonAction>() : null;
					if(theButton != null) {
						theButton.Click(i);
					}
				}
			}
		}
	}
}
