/*
 * Handles a level-change request: LoadTheLevel either blocks it with a HUD event, hands an index
 * to the GameManager FSM or to LevelManager, or loads a scene by name. Start must run first to
 * cache the HUD and LevelManager.
 */
using UnityEngine;

public class LoadLevel : MonoBehaviour
{
    public string LevelToLoad;
    public int LevelToLoadNum;
    GameObject _hud;

    public bool SetLevelInsteadOfLoad = false;
    public bool DoesNotNeedToLoad = false;
    LevelManager lmanager;
    void Start ()
    {
        _hud = GameObject.Find("HUD");

        lmanager = FindObjectOfType<LevelManager>();
    }

    void Update ()
    {

    }

    public void LoadTheLevel()
    {
        if(DoesNotNeedToLoad)
        {
            _hud.GetComponent<PlayMakerFSM>().SendEvent("BlockOutButton");
            return;
        }
        // A zero index means none is set, so scene 0 is never reached by index and the name path
        // runs instead.
        if(LevelToLoadNum !=0)
        {
            //LOADING/START level by Index
            if(SetLevelInsteadOfLoad)
            { 
                var gameManager = PlayMakerGlobals.Instance.Variables.GetFsmGameObject("GameManager").Value;
                gameManager.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt("NewLevelToLoad").Value =  LevelToLoadNum;
                // One-shot: the next call on this component starts the delayed load instead.
                SetLevelInsteadOfLoad = false;
            }
            else
            {
                lmanager.StartCoroutine("LoadLevelAfterDelay", LevelToLoadNum);
            }
            return; 
        }
        if (LevelToLoad != string.Empty)
        {
            //LOADING/START level by NAME
            Application.LoadLevel(LevelToLoad);
            return;
        }
    }
}
