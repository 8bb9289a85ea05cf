using UnityEngine;
using HutongGames.PlayMaker;

public class OffsetShadow : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        // Every child sprite gets the same global shadow colour, including the root's own
        // renderer.
        Color sColour = FsmVariables.GlobalVariables.GetFsmColor("ShadowColour").Value;
        SpriteRenderer[] shadowRenderers = GetComponentsInChildren<SpriteRenderer>();

        foreach (var sr in shadowRenderers)
        {
            sr.color = sColour;
        }
        //Move the shadow to the a nice offset so its noticeable
        transform.position = new Vector3(transform.position.x + 0.015f, transform.position.y - 0.0175f, transform.position.z);
        
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
