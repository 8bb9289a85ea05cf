using UnityEngine;

public class HUDVisibilityToggler : MonoBehaviour
{

	// This script toggles the state of the HUD on or off

	private GameObject _hud;


	// Standard Unity method
	void Start ()
	{
		// Find only sees active objects, so HUD must be active at Start.
		_hud = GameObject.Find("HUD");
	}


	void Update()
	{
		// When the user presses h, toggle the hud visibility state
		if (Input.GetKeyDown(KeyCode.H))
		{
			_hud.SetActive(!_hud.gameObject.activeSelf);    
		}
	}
}
