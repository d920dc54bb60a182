/*
 * Holds per-weapon settings that WeaponsControl reads when a weapon is activated and fired: gun
 * mode, timings, range, power, animation and sound clips, and optional parts such as muzzle flash,
 * shell ejection, flame particles, bow arrow and minigun barrels. WeaponsControl tests the muzzle,
 * shell prefab and arrow references before use, so those may be left empty.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WeaponComponents : MonoBehaviour
{

    #region Defs
    // Weapon Components
    [Serializable]
    public class WComponents
    {
        public Animations animations;
        public Sounds sounds;
        public Transform shellPoint;
        public GameObject shellPrefab;
        public ParticleSystem flamerParticle;
        public Transform muzzle;
        public Transform arrow;
        public Transform miniGunbarrels;
    }

    [Serializable]
    public class Animations
    {
        public AnimationClip idle;
        public AnimationClip fire;
        public AnimationClip hide;
    }

    [Serializable]
    public class Sounds
    {
        public AudioClip ready;
        public AudioClip fire;
    }
    #endregion

    // Inspector
    public GunMode gunMode;
    public WComponents components;
    public float readyTime = 1.0f;
    public float fireTime = 1.0f;
    public float fireSpeed = 1.0f;
    public float fireDistance = 100.0f;
    public float firePower = 50.0f;
    public int maxBulletsShot = 1;
}
