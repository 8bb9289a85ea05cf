/*
 * Pressing F1 flags a screenshot, which is taken on the next frame at five times screen resolution
 * and named with the current game time.
 */
using UnityEngine;

public class CaptureScreenshot : MonoBehaviour
{
	Canvas HUDCanvas;

	private bool takeShot;

	public void Start()
	{
		HUDCanvas = GetComponent<Canvas>();
	}

	void Update () 
	{
		if (!takeShot)
		{
			HUDCanvas.enabled = true;
		}

		if (takeShot)
		{
			Application.CaptureScreenshot ("L:/Projects/PuzzlepopsTrickOrTreat/Screenshot" + Time.time.ToString() + ".png", 5);
			takeShot = false;
		}

		if (Input.GetKeyUp (KeyCode.F1))
		{
			takeShot = true;
		}
	}
}
