/// <summary>
/// GameRotatorMotor.cs
/// 
/// attach this script to "GameRotator" prefab
/// 
/// </summary>
using UnityEngine;
using System.Collections;

public class GameRotatorMotor : MonoBehaviour {
	Transform itsTransform;
	Transform itsParent;
	int itsRotatorId;
	float itsTurnDelay;
	bool isBusy;

	void Awake() {
		itsTransform = transform;
	}

	public void SetUp(int theId) {
		itsRotatorId = theId;
		// Lays rotator ids 0 to 3 out as a two-by-two grid around the origin. id/2 is integer
		// division, so id 2 sits at (-0.5, -0.5). The parent is stored so turned tiles can be
		// handed back.
		itsTransform.position = new Vector3(itsRotatorId % 2 - 0.5f, 0.5f - itsRotatorId / 2, 0);
		itsParent = itsTransform.parent;
	}

	public void TurnRight(Transform[] theTargets, float theDelay) {
		isBusy = true;
		itsTurnDelay = theDelay;
		foreach(var theTarget in theTargets) {
			theTarget.parent = itsTransform;
		}
		StartCoroutine("TurnSequence", false);
	}

	public void TurnLeft(Transform[] theTargets, float theDelay) {
		isBusy = true;
		itsTurnDelay = theDelay;
		foreach(var theTarget in theTargets) {
			theTarget.parent = itsTransform;
		}
		StartCoroutine("TurnSequence", true);
	}

	/// <summary>
	/// Moves back 0.1 along Z and eases from 0 to 90 degrees over itsTurnDelay seconds. It turns
	/// negative for TurnRight and positive for TurnLeft. It then snaps to exactly 90 from the start
	/// angle and restores Z.
	/// </summary>
	IEnumerator TurnSequence(bool isReverse) {
		float theStartTime = Time.time;
		float t = 0;
		float theStartAngle = itsTransform.localEulerAngles.z;
		itsTransform.Translate(-0.1f * Vector3.forward);	// receding Z position while turning
		yield return null;
		t = Time.time - theStartTime;
		while(t < itsTurnDelay) {
			// use Lerp for smart movement
			float theAngle = Mathf.LerpAngle(0, 90, t / itsTurnDelay);
			itsTransform.localEulerAngles = new Vector3(0, 0, theStartAngle + (isReverse ? theAngle : -theAngle));
			yield return null;
			t = Time.time - theStartTime;
		}
		itsTransform.localEulerAngles = new Vector3(0, 0, theStartAngle + (isReverse ? 90 : -90));
		itsTransform.Translate(0.1f * Vector3.forward);
		// Goes from the last child index down, since each reparent removes a child and shifts
		// later indices.
		for(int i = 3; 0 <= i; i--) {
			itsTransform.GetChild(i).parent = itsParent;
		}
		isBusy = false;
	}

	public bool RefBusy() {
		return isBusy;
	}
}
