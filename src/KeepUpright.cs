using UnityEngine;


public class KeepUpright : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Sets world rotation once at start; later parent rotation is not countered.
		transform.rotation = Quaternion.identity;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
