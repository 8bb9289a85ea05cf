using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour
{
	public float delay = 1;
	private GameObject myGO;

	// Use this for initialization
	void Start () {
		myGO = this.gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		// delay counts down in seconds; the default 1 removes the object after one second.
		delay -= 1 * Time.deltaTime;
		if (delay <= 0 && myGO != null)
		{
			Destroy (myGO);
		}
	}
}
