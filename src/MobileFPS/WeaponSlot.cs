/*
 * A selectable wheel slot that holds at most one weapon. Selecting it raises OnSlotSelect with the
 * slot itself. AssignWeapon adds an icon under the slot's Root child and locks the slot.
 * ClearCurrentWeapon removes the icon and unlocks the slot.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace MobileFPS
{
    public class WeaponSlot : Selectable
    {
        public event Action<WeaponSlot> OnSlotSelect;
        public WeaponUI currentWeapon { get; private set; }

        private GameObject currentWeaponUI;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            
            if(OnSlotSelect != null)
                OnSlotSelect(this);
        }

        /// <summary>
        /// Instantiates the icon prefab, centers it under Root at unit scale and gives it the
        /// weapon's sprite. The slot is then made non-interactable, which is how the wheel marks a
        /// slot as occupied.
        /// </summary>
        public void AssignWeapon(GameObject weaponUIPrefab, WeaponUI weaponUI)
        {
            currentWeapon = weaponUI;

            var root = transform.Find("Root") as RectTransform;
            var weaponUIObj = Instantiate(weaponUIPrefab).GetComponent<RectTransform>();
            var weaponUIImage = weaponUIObj.GetComponent<Image>();

            weaponUIObj.SetParent(root);
            weaponUIObj.anchoredPosition = Vector2.zero;
            weaponUIObj.localScale = Vector3.one;
            weaponUIImage.sprite = weaponUI.weaponIcon;

            currentWeaponUI = weaponUIImage.gameObject;

            interactable = false;
        }

        /// <summary>
        /// Unlocks the slot even when it held no weapon. The icon object is destroyed only if one
        /// exists.
        /// </summary>
        public void ClearCurrentWeapon()
        {
            currentWeapon = null;
            interactable = true;
            
            if(currentWeaponUI)
                Destroy(currentWeaponUI);
        }

        /// <summary>
        /// Does nothing while the slot shows no icon. Otherwise it tints the icon's Graphic.
        /// </summary>
        public void SetWeaponColor(Color color)
        {
            if (currentWeaponUI == null)
                return;

            currentWeaponUI.GetComponent<Graphic>().color = color;
        }
    }
}
