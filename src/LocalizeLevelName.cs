/*
 * Sets a Text's localization term from the GameManager FSM's LevelName and, when LevelManager
 * reports the loaded scene completed, appends a yellow marker.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using HutongGames.PlayMaker;

public class LocalizeLevelName : MonoBehaviour {

    LevelManager lmanager;

    string solvedLoc;

    Text myText;

	// Use this for initialization
	void Start () 
    {
        lmanager = FindObjectOfType<LevelManager>();

        myText = GetComponent<Text>();

        // The Text's starting content becomes the marker's label, captured before any
        // localization.
        solvedLoc = myText.text;

	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public void UpdateLevelNameLoc()
    {
        var gameManager = FsmVariables.GlobalVariables.GetFsmGameObject("GameManager").Value;

        //LOC Level Name
        GetComponent<Localize>().SetTerm(gameManager.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmString("LevelName").Value, null);

        //Mark already solved levels
        if (lmanager.HasPlayerCompletedLevel(Application.loadedLevel))
        {
            // Appended rather than assigned, so the marker sits on a new line under the name.
            myText.text += "\n<color=yellow><size=20>("+solvedLoc+")</size></color>";
        }


    }
}
