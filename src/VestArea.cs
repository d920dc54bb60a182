using UnityEngine;

public class VestArea : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            // Writes a static flag on PlayerControl, so all VestArea triggers share one state.
            PlayerControl.isVestArea = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            // Leaving any vest area clears the flag even if the player still stands in another.
            PlayerControl.isVestArea = false;
        }
    }
}
