/*
 * Each particle collision sends ReceiveDamage with 15 up the struck object's hierarchy.
 */
using UnityEngine;

public class flamedamage : MonoBehaviour {

	void OnParticleCollision(GameObject other)
	{
		other.SendMessageUpwards("ReceiveDamage",15f,SendMessageOptions.DontRequireReceiver);
	}
}
