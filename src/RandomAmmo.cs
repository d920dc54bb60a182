/*
 * Chooses a random bought weapon for an ammo pickup. Indices whose BoughtWeapon pref is 1 fill
 * randomList, one is drawn and its model shown, and randomWeapon is read by PlayerControl.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class RandomAmmo : MonoBehaviour {

    [HideInInspector] public int randomWeapon;
    public GameObject[] weapons;
    public List<int> randomList;

	void Start () {

        for (int i = 0; i < weapons.Length;i++)
        {
            if (PlayerPrefs.GetInt("BoughtWeapon" + i.ToString() ) == 1)
            {
                randomList.Add(i);
            }
        }

        randomWeapon = randomList[ UnityEngine.Random.Range(0, randomList.Count ) ];
        weapons[randomWeapon].SetActive(true);
	}
}
