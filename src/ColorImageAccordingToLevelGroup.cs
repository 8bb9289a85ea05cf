/*
 * Each frame recolours the Image with the current level group's gradient top or bottom colour,
 * read from the object named LevelManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorImageAccordingToLevelGroup : MonoBehaviour 
{
	LevelManager lmanager;
	Image myImage;
	public bool top = true;

	// Use this for initialization
	void Start () 
	{
		lmanager = GameObject.Find ("LevelManager").GetComponent<LevelManager> ();
		myImage = GetComponent<Image> ();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (top) 
		{
			// Polled every frame so the colour follows group changes.
			myImage.color = lmanager.CurrentGroupGradientTopColour ();
		} 
		else 
		{
			myImage.color = lmanager.CurrentGroupGradientBottomColour ();
		}
	}
}
