/*
 * Weapon wheel that opens in two modes. OpenToAdd opens it with only empty slots usable and places
 * the pending weapon's icon on whichever slot is selected; AddAndClose then hands the weapon to
 * the WeaponsManager by name. OpenToSelect makes every slot usable, and SelectAndClose equips the
 * chosen slot's weapon, or nothing. While open, time slows and the crosshairs and look controls
 * are disabled; a player death empties every slot.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
    /// <summary>
    /// Pairs a weapon with the icon shown for it in a slot.
    /// </summary>
    [Serializable]
    public class WeaponUI
    {
        public Weapon targetWeapon;
        public Sprite weaponIcon;
    }

    public class WeaponWheel : PlayerEventsReceiver
    {
        /// <summary>
        /// Invoked with the weapon name after AddAndClose has handed the weapon to the manager.
        /// </summary>
        public Action<string> OnWeaponAdded;


        [SerializeField, Tooltip("A list with all the weapons that can be added.")]
        private WeaponUI[] weaponList;

        [SerializeField, Tooltip("WeaponManager script that handles adding, removing and selecting weapons.")]
        private WeaponsManager wpnManager;

        [SerializeField, Tooltip("A prefab with a weapon icon, icons are created from this object, and then only the sprite will be changed.")]
        private GameObject weaponIconPrefab;

        [SerializeField, Tooltip("A panel that will blur the environment while the wheel is shown.")]
        private GameObject blurPanel;

        [SerializeField, Tooltip("Root GameObject under all the weapon slots are.")]
        private GameObject slotsRoot;

        [SerializeField, Tooltip("This is the script that handles looking around, it will be disabled when the wheel is active.")]
        private LookAround lookAroundScript;

        [SerializeField, Tooltip("Root GameObject under all the crosshairs are, they will be disabled when the wheel is active.")]
        private CanvasGroup crosshairsRoot;

        [SerializeField, Tooltip("This button opens the wheel and tries to add a weapon.")]
        private GameObject addButton;

        [SerializeField, Tooltip("This button opens the wheel and tries to select a weapon.")]
        private GameObject selectButton;

        [Tooltip("The icon of the 'Open' button.")]
        [SerializeField]
        private Image openButtonIcon;

        [SerializeField, Tooltip("An empty texture.")]
        private Sprite emptyIcon;
        
        /// <summary>
        /// Decides whether selecting a slot moves the pending icon. It is reset to None each time
        /// the wheel closes.
        /// </summary>
        private WeaponWheelState currentState;
        private WeaponSlot[] weaponSlots;
        private WeaponSlot selectedSlot;
        private WeaponUI currentWeaponToAddUI;
        private string currentWeaponToAdd;


        private void Start()
        {
            // Includes inactive slots, because ToggleWheel deactivates slotsRoot while the wheel
            // is closed.
            weaponSlots = GetComponentsInChildren<WeaponSlot>(true);

            foreach (var weaponSlot in weaponSlots)
            {
                weaponSlot.OnSlotSelect += OnSlotSelection;
            }

            playerEvents.OnDeath += HandleDeath;
        }

        /// <summary>
        /// Needs a selected slot. If nothing is equipped yet, the open button takes the new
        /// weapon's icon. The name is cleared only after OnWeaponAdded listeners have received it.
        /// </summary>
        public void AddAndClose()
        {
            if (selectedSlot == null)
                return;

            if (!wpnManager.hasWeaponEquipped)
            {
                openButtonIcon.sprite = selectedSlot.currentWeapon.weaponIcon;
            }

            wpnManager.AddWeapon(currentWeaponToAdd);
            // Closes before selectedSlot is cleared, so that ToggleWheel can still reset that
            // slot's icon to white.
            ToggleWheel(false);
            selectedSlot = null;
            currentWeaponToAddUI = null;

            if(OnWeaponAdded != null)
                OnWeaponAdded(currentWeaponToAdd);

            currentWeaponToAdd = String.Empty;
        }

        /// <summary>
        /// Equips the selected slot's weapon, or nothing for an empty slot, and shows the matching
        /// icon on the open button before closing.
        /// </summary>
        public void SelectAndClose()
        {
            if (selectedSlot == null)
                return;

            if (selectedSlot.currentWeapon == null)
            {
                openButtonIcon.sprite = emptyIcon;
                wpnManager.SelectWeapon(null);
            }
            else
            {
                wpnManager.SelectWeapon(selectedSlot.currentWeapon.targetWeapon);
                openButtonIcon.sprite = selectedSlot.currentWeapon.weaponIcon;
            }

            selectedSlot = null;

            ToggleWheel(false);
            selectedSlot = null;
        }

        /// <summary>
        /// Logs an error and returns false when no listed entry has a weapon with this name. If
        /// several entries match, the first one is used.
        /// </summary>
        public bool OpenToAdd(string weaponToAdd)
        {
            var wpnUIList = weaponList.Where(wpnUI => wpnUI.targetWeapon != null 
                && wpnUI.targetWeapon.weaponName == weaponToAdd).ToArray();

            if (wpnUIList.Length == 0)
            {
                Debug.LogError("WeaponWheel ERROR: You tried to add the '" + weaponToAdd + "' weapon to the wheel" +
                               ", and is not recognized, please make sure is in the Weapon wheel's list!");

                return false;
            }

            currentWeaponToAddUI = wpnUIList[0];
            
            ToggleWheel(true);

            currentWeaponToAdd = weaponToAdd;
            currentState = WeaponWheelState.Add;
            
            // Only empty slots stay interactable, so filled slots cannot be overwritten.
            MakeSlotsInteractable(true);

            selectButton.SetActive(false);
            addButton.SetActive(true);

            // Selecting the first empty slot raises OnSlotSelect, which places the pending icon
            // there straight away. If every slot is full, no slot is selected here.
            foreach (var slot in weaponSlots)
            {
                if (slot.interactable == false)
                    continue;

                slot.Select();
                break;
            }

            return true;
        }

        public void OpenToSelect()
        {
            ToggleWheel(true);
            currentState = WeaponWheelState.Select;

            // Every slot becomes selectable, filled or empty. In Select mode, a selection is only
            // recorded.
            MakeSlotsInteractable(false);

            selectButton.SetActive(true);
            addButton.SetActive(false);
        }

        public bool IsFull()
        {
            foreach (var slot in weaponSlots)
            {
                if (slot.currentWeapon == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Opening shows the blur and the slots, hides the crosshairs, disables looking around and
        /// raises the opened event. Closing reverses these, raises the closed event, resets the
        /// state to None and whitens the selected slot's icon.
        /// </summary>
        private void ToggleWheel(bool active)
        {
            blurPanel.SetActive(active);
            lookAroundScript.enabled = !active;
            crosshairsRoot.alpha = active ? 0 : 1;
            
            slotsRoot.SetActive(active);

            // Keeps physics at 50 steps per real second in both modes: 0.1 / 0.002 and 1 / 0.02
            // both give 50.
            Time.timeScale = active ? 0.1f : 1f;
            Time.fixedDeltaTime = active ? 0.002f : 0.02f;

            // Tell the listeners (e.g. the weapons manager) that the wheel opened or closed.
            if (active)
                playerEvents.TriggerOnWeaponWheelOpened();
            else
                playerEvents.TriggerOnWeaponWheelClosed();

            if (!active)
            {
                currentState = WeaponWheelState.None;

                if (selectedSlot)
                {
                    selectedSlot.SetWeaponColor(Color.white);
                }
            }

            var audioSource = GetComponent<AudioSource>();

            if (audioSource)
            {
                if (active)
                {
                    audioSource.Play();
                }
                else
                {
                    audioSource.Stop();
                }
            }
        }

        /// <summary>
        /// With filterByWeapon true, only empty slots can be selected; with false, every slot can.
        /// </summary>
        private void MakeSlotsInteractable(bool filterByWeapon)
        {
            foreach (var slot in weaponSlots)
            {
                slot.interactable = !filterByWeapon || slot.currentWeapon == null;
            }
        }

        /// <summary>
        /// In Add mode, the pending icon follows the selection. The previously selected slot is
        /// emptied and unlocked, then the new slot receives the icon, becomes non-interactable and
        /// is tinted translucent red. In other states, the slot is only recorded.
        /// </summary>
        private void OnSlotSelection(WeaponSlot selectedSlot)
        {
            var previouslySelected = this.selectedSlot;

            this.selectedSlot = selectedSlot;

            switch(currentState)
            {
                case WeaponWheelState.Add:
                    
                    if (previouslySelected)
                    {
                        previouslySelected.ClearCurrentWeapon();
                        previouslySelected.SetWeaponColor(Color.grey);
                    }

                    selectedSlot.AssignWeapon(weaponIconPrefab, currentWeaponToAddUI);
                    selectedSlot.SetWeaponColor(new Color(0.85f, 0, 0, 0.7f));
                    break;
            }
        }

        /// <summary>
        /// Empties every slot and shows the empty icon on the open button, then closes the wheel,
        /// which also restores normal time.
        /// </summary>
        private void HandleDeath()
        {
            foreach (var weaponSlot in weaponSlots)
            {
                weaponSlot.ClearCurrentWeapon();
            }

            openButtonIcon.sprite = emptyIcon;
            
            Time.timeScale = 1;
            ToggleWheel(false);
        }
    }

    /// <summary>
    /// None means the wheel is closed. Add and Select match the two ways of opening it.
    /// </summary>
    enum WeaponWheelState
    {
        None,
        Add,
        Select
    }
}
