/*
 * Counts down effectDuration seconds from each enable. At zero it stops the particle system and
 * its children, and disables a CFX3_Demo_Translate on the same object if there is one, so the
 * effect stops moving.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX3_AutoStopLoopedEffect : MonoBehaviour
{
    public float effectDuration = 2.5f;

    float d;

    void OnEnable()
    {
        d = effectDuration;
    }


    void Update()
    {
        if (d > 0)
        {
            d -= Time.deltaTime;
            if (d <= 0)
            {
                GetComponent<ParticleSystem>().Stop(true);

                CFX3_Demo_Translate moveScript = gameObject.GetComponent<CFX3_Demo_Translate>();
                if (moveScript != null)
                    moveScript.enabled = false;
            }
        }

    }
}
