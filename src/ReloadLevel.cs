using UnityEngine;
using System.Collections;
using HutongGames.PlayMaker;

public class ReloadLevel : MonoBehaviour
{
    GameObject _hud;

    bool loading;

    void Start ()
    {
        _hud = GameObject.Find("HUD");
    }

    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            ReloadThisLevel();
        }
    }

    public void ReloadThisLevel()
    {
        // Blocks repeat presses of R while a reload is already pending.
        if(!loading)
        {
            loading = true;
            StartCoroutine(LoadLevelAfterDelay(Application.loadedLevel));
 
        }
        
    }
    IEnumerator LoadLevelAfterDelay(int level)
    {
        // 0.1s pause, then the wipe, then 0.385s for the animation before the load.
        yield return new WaitForSeconds(0.1f);

        _hud.GetComponent<Animator>().SetTrigger("Wipe");

        //Delay a bit because of the animation 
        yield return new WaitForSeconds(0.385f); 
       
        // Cleared before loading because the reload replaces this scene's objects.
        loading = false;
        // Kept through the load, which would end this coroutine with its scene, until SkipIntro is sent;
        // the new scene's copy takes the R key meanwhile.
        DontDestroyOnLoad(gameObject);
        enabled = false;
        Application.LoadLevel(level);
        // Waits for the new scene so Camera.main refers to its camera, not the old one.
        yield return new WaitForSeconds(0.2f);
        //THE SNAKE LEVEL is started with a 'Castle' entrance, when reloading this stage we should skip that intro
        Camera.main.GetComponent<PlayMakerFSM>().SendEvent("SkipIntro");
        Destroy(gameObject);
    }
}
