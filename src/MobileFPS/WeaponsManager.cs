using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace MobileFPS
{
    /// <summary>
    /// Tracks which weapons the player owns, which one is equipped, and forwards attack and reload
    /// input to it.
    /// </summary>
    public class WeaponsManager : CombatInputOutput
    {
        [Tooltip("Normally this should be the PlayerMovement script attached to the player.")]
        [SerializeField]
        [Header("External References")]
        private MovementInputOutput movementIO;

        [Tooltip("First person camera used for rendering the first person stuff.(like weapons)")]
        [SerializeField]
        private Camera firstPersonCamera;

        [Tooltip("If this is enabled, various messages will be printed in the console, related to weapon management.")]
        [SerializeField]
        private bool logInfo;

        // Holds all weapons attached as children on this manager.
        private List<Weapon> allWeapons;
        // Holds all weapons that the player owns.
        private List<Weapon> ownedWeapons;

        // Holds the weapon that is currently equipped.
        private Weapon equippedWeapon;

        // Returns true if we have a weapon equipped.
        public bool hasWeaponEquipped
        {
            // Unity's overloaded null check, so a destroyed weapon also counts as not equipped.
            get { return equippedWeapon != null; }
        }

        // True while the weapon wheel is opened.
        private bool wheelIsOpened;

        private void Start()
        {
            // Convert all weapons as children on this manager to a list,
            // so it is easier to search through.
            allWeapons = GetComponentsInChildren<Weapon>().ToList();

            // Instantiate the ownedWeapons list.
            ownedWeapons = new List<Weapon>();

            // Respawn clears ownership, so weapons must be added again after each respawn.
            playerEvents.OnRespawn += HandleRespawn;

            playerEvents.OnWeaponWheelClosed += () => wheelIsOpened = false;
            playerEvents.OnWeaponWheelOpened += () => wheelIsOpened = true;
        }

        private void Update()
        {
            // No attack or reload while sprinting or while the weapon wheel is open.
            if (movementIO.isSprinting || wheelIsOpened)
                return;

            if (hasWeaponEquipped)
            {
                // A single press takes priority; continuous fire is tried only when no single
                // press was seen this frame.
                if (tryAttackOnce)
                    equippedWeapon.TryAttack(false);
                else if (tryAttackContinuous)
                    equippedWeapon.TryAttack(true);

                if (tryReload)
                    equippedWeapon.TryReload();
            }
        }

        // Add specified amount of ammo to specified weapon (if it is owned),
        // Returns true if we have the weapon specified(and we picked up some ammo),
        // returns false otherwise.
        public bool AddAmmo(string weaponName, int amount)
        {
            foreach (Weapon weap in ownedWeapons)
            {
                var ammoHandler = weap.GetComponent<IAmmoHandler>();
                // If the weap has IAmmoHandler components + it has the name specified.
                if (ammoHandler != null && weap.weaponName == weaponName)
                {
                    // Receives the amount actually taken, which can be zero when the weapon's
                    // stock is already full.
                    int dumb = 0; // Amount of ammo actually picked up.

                    // Add the specified amount
                    ammoHandler.AddAmmo(amount, out dumb);

                    // If the weapon is full, the search goes on to any other owned weapon with the
                    // same name.
                    if (dumb > 0)
                        return true;
                }
            }

            // If we reached this far: we don't have the weapon specified
            // or we haven't picked up the ammo.
            return false;
        }

        /// <summary>
        /// Adds whole clips, e.g. 3 clips of a 30-round clip size offer 90 rounds; returns true
        /// only if some were taken.
        /// </summary>
        public bool AddAmmoClips(string weaponName, int numberOfClips)
        {
            foreach (Weapon weap in ownedWeapons)
            {
                var ammoHandler = weap.GetComponent<IAmmoHandler>();

                if (ammoHandler != null && weap.weaponName == weaponName)
                {
                    int dumb = 0; // Amount of ammo actually picked up.

                    // Add the specified amount multiplied by how many clips when the weapons clip size
                    // (numberOfClips * clipSize).
                    ammoHandler.AddAmmo(ammoHandler.clipSize * numberOfClips, out dumb);

                    // If we picked up some ammo, then return true.
                    if (dumb > 0)
                        return true;
                }
            }

            // If we reached this far: we don't have the weapon specified
            // or we haven't picked up the ammo.
            return false;
        }

        // Add the specifid weapon to the 'ownedWeapons' if we find it,
        // if this weapon manager is not already holding the specified weapon
        // then equip it as well.
        public void AddWeapon(string weaponToAdd)
        {
            // Search through all weapons
            foreach (Weapon weap in allWeapons)
            {
                // if found
                if (weap.weaponName == weaponToAdd)
                {
                    // Add to ownedWeapons.
                    ownedWeapons.Add(weap);

                    // Print message
                    if (logInfo)
                        Debug.Log(weap.weaponName.ToUpper() + " weapon added.");

                    // If no weapon is equipped, equip this weapon.
                    if (!hasWeaponEquipped)
                        EquipWeapon(ownedWeapons.Count - 1);

                    // Only the first weapon with a matching name is added, and nothing stops it
                    // being added to ownedWeapons twice.
                    break; // Weapon found, stop the search.
                }
            }
        }

        public void SelectWeapon(Weapon targetWeapon)
        {
            // If the weapon is null
            //
            // This function with null weapon happens when you don't have
            // any weapons in the weapon wheel. This gets called every frame
            // in the Update, to check if player wants to switch weapon,
            // therefor we check if we have a weapon equipped and if we do
            // then we unequip(EquipWeapon(~someNumber~, this also hides)).
            if (targetWeapon == null)
            {
                // Called every frame with null when the wheel holds nothing; unequipping only when
                // something is equipped avoids firing the equip event each frame.
                if (hasWeaponEquipped)
                    EquipWeapon(-1);
            }
            else
            {
                // Basically find the index of the targetWeapon inside ownedWeapons,
                // and pass the index to the EquipWeapon method.
                for (int i = 0; i < ownedWeapons.Count; i++)
                {
                    // if we found the weapon
                    if (ownedWeapons[i] == targetWeapon)
                    {
                        // Equip this weapon
                        EquipWeapon(i);
                        // A weapon that is not owned is ignored and the current weapon stays
                        // equipped.
                        break; // stop the search
                    }
                }
            }
        }

        // Returns true if this object has the given weapon,
        // returns false otherwise.
        public bool HasWeapon(string weaponName)
        {
            // Go through all owned weapons
            foreach (Weapon weap in ownedWeapons)
            {
                // If we found the weapon specified then return true
                if (weap.weaponName == weaponName)
                    return true;
            }

            // If we reached this far then we didn't return true,
            // therefor we don't have the given weapon.
            return false;
        }

        #region Private

        // Hides the currently equipped weapon and equips
        // a weapon specified by the parameter.
        // Passing -1 only hides the currently equipped weapon.
        // Basically: Changes the weapon.
        private void EquipWeapon(int weaponIndex)
        {
            // If we are trying to switch to a new weapon, or equip a weapon for the first time...
            if (weaponIndex > -1)
            {
                // Don't equip the same weapon that we are holding
                if (ownedWeapons.Count > weaponIndex && equippedWeapon
                    && equippedWeapon.GetInstanceID() == ownedWeapons[weaponIndex].GetInstanceID())
                    return;

                // If we only have a weapon equipped - hide it
                if (equippedWeapon)
                    equippedWeapon.Hide(0f);

                // Equip a new weapon
                equippedWeapon = ownedWeapons[weaponIndex];
                // Show also pushes back nextTimeCanAttack, so a freshly equipped weapon cannot
                // fire until its show delay passes.
                equippedWeapon.Show(0f); // Show it
                // Field of view changes only on equip; unequipping leaves the last weapon's value.
                firstPersonCamera.fieldOfView = equippedWeapon.fieldOfView; // Set new field of view
            }
            // Hide the weapon that we are currently equipped passing -1
            else if (equippedWeapon)
            {
                equippedWeapon.Hide(0f);
                // Cleared after hiding so the equip event below reports null for an empty hand.
                equippedWeapon = null;
            }
            // Raised even when -1 is passed with nothing equipped, carrying null.
            playerEvents.TriggerOnWeaponEquip(equippedWeapon);
        }

        private void HandleRespawn()
        {
            if (equippedWeapon)
            {
                // Hide the weapon
                equippedWeapon.Hide(0);
                // Make equppedWeapon null
                equippedWeapon = null;
            }

            // Reset all weapons
            ownedWeapons.Clear();
        }

        #endregion
    }
}
