/*
 * Rebuilds a grid of level buttons each time the object is enabled, choosing the completed,
 * current or locked prefab for each level against the saved "HighestLevel".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelList : MonoBehaviour
{

	public GameObject levelButtonPrefab;
	public GameObject levelButtonCompletePrefab;
	public GameObject levelButtonLockedPrefab;
	public int numberOfLevels;

	void OnEnable()
	{
		var children = new List<GameObject>();
		foreach (Transform child in transform) children.Add(child.gameObject);
		children.ForEach(child => Destroy(child));

		// A missing key reads as 0, so every level shows locked; with 3 saved and 5 levels, 1 and
		// 2 are complete, 3 is current, and 4 and 5 are locked.
		int levelCounter = PlayerPrefs.GetInt("HighestLevel");

		if (numberOfLevels > 0)
		{
			for (int i = 1; i <= numberOfLevels; i++)
			{
				GameObject uiButton = new GameObject ();
				if (i < levelCounter) {
					Destroy (uiButton);
					uiButton = (GameObject)Instantiate (levelButtonCompletePrefab, new Vector3 (0, 0, 0), Quaternion.identity);
				}

				if (i == levelCounter) {
					Destroy (uiButton);
					uiButton = (GameObject)Instantiate (levelButtonPrefab, new Vector3 (0, 0, 0), Quaternion.identity);
				}

				if (i > levelCounter) {
					Destroy (uiButton);
					uiButton = (GameObject)Instantiate (levelButtonLockedPrefab, new Vector3 (0, 0, 0), Quaternion.identity);
				}

				// Passing false keeps the prefab's local layout values instead of preserving its
				// world position.
				uiButton.transform.SetParent(transform, false);

				// Each prefab must carry a LoadLevel component, or this line throws.
				uiButton.GetComponent<LoadLevel>().LevelToLoadNum = i; 

				Text uiText = uiButton.GetComponentInChildren<Text>();
				if (uiText != null)
				{
					uiText.text = i.ToString();
				}
			}
		}
	}

	void Update()
	{
	}
}
