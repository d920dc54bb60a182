using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
	public class AmmoInfo : PlayerEventsReceiver
	{
		[Tooltip("This Text component is used for displaying the ammo.")]
		[SerializeField]
		private Text ammoText;

		private Weapon equippedWeapon;

		private void Start()
		{
			//Subscribe important events
			playerEvents.OnWeaponEquipped += HandleWeaponEquip;
			playerEvents.OnWeaponAmmoChanged += HandleWeaponAmmoChange;
			playerEvents.OnDeath += delegate () { ShowWeaponAmmo(null); };
		}

		private void HandleWeaponEquip(Weapon weapon)
		{
			//This method is called when a new weapon is equipped

			equippedWeapon = weapon;

			// A null weapon means nothing is equipped, which clears the text.
			IAmmoHandler ammoHandler = weapon ? weapon.GetComponent<IAmmoHandler>() : null;
			ShowWeaponAmmo(ammoHandler);
		}

		private void HandleWeaponAmmoChange(IAmmoHandler ammoHandler)
		{
			//This method is called when an ammo change occurs

			//Check if the changed ammo belongs to the currently equipped weapon
			if(ammoHandler.targetWeapon == equippedWeapon)
				ShowWeaponAmmo(ammoHandler);
		}

		private void ShowWeaponAmmo(IAmmoHandler ammoHandler)
		{
			//Shows the ammo, clears the ammo UI if ammoHandler is null

			if (ammoHandler != null)
				ammoText.text = ammoHandler.currentAmmoInClip + " / " + ammoHandler.currentAmmoInStock;
			else
				ammoText.text = string.Empty;
		}
	}
}
