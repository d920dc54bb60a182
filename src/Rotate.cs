/*
 * Spins its object about local z at 100 degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rotate : MonoBehaviour
{

    // Init
    void Start()
    {

    }

    // Control
    void Update()
    {
        transform.Rotate(Vector3.forward * Time.deltaTime * 100.0f);
    }
}
