using UnityEngine;
using UnityEngine.UI;

public class QuitButton : MonoBehaviour {

	public GameObject QuitPromptContainer;

	// Use this for initialization
	void Start () {
		Button quitButton = GetComponent<Button>();
		quitButton.interactable = true;
		// The button ends non-interactable; the quit prompt opens on Escape instead.
		quitButton.interactable = false;

	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			QuitPromptContainer.SetActive(true);
		}
	}
}
