/*
 * After each enable, checks every half second whether the particle system or any of its children
 * is still alive. Once nothing is alive, it deactivates the object or destroys it, depending on
 * OnlyDeactivate.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool OnlyDeactivate;

    void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
    }

    IEnumerator CheckIfAlive()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (!GetComponent<ParticleSystem>().IsAlive(true))
            {
                if (OnlyDeactivate)
                { 
                      gameObject.SetActive(false);
                }
                else
                    GameObject.Destroy(gameObject);
                break;
      }
        }
    }

}
