/*
 * On Awake, spawns EffectToAttach at this position and parents it here so it follows.
 */
using UnityEngine;


public class AttachEffect : MonoBehaviour
{
	public GameObject EffectToAttach;

	void Awake()
	{
		GameObject g = (GameObject)Instantiate (EffectToAttach, transform.position, Quaternion.identity);
		g.transform.parent = transform;
	}
}
