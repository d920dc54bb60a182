namespace MobileFPS
{
    // This class is similar to MonsterEvents.cs found in the monsters folder.
    // Besides the events of any alive entity, it holds the weapon events of the player.
    public class PlayerEvents : EntityEvents
    {
        // Invoked when a weapon is equipped (null when the player is left unarmed)
        public event System.Action<Weapon> OnWeaponEquipped;
        // Invoked when a weapon attacks
        public event System.Action<Weapon> OnWeaponAttack;
        // Invoked when the ammo of a weapon changes (shot, reload, pick up)
        public event System.Action<IAmmoHandler> OnWeaponAmmoChanged;
        // Invoked when the weapon wheel is opened
        public event System.Action OnWeaponWheelOpened;
        // Invoked when the weapon wheel is closed
        public event System.Action OnWeaponWheelClosed;

        // Invokes OnWeaponEquipped event
        public void TriggerOnWeaponEquip(Weapon weapon)
        {
            // If the event is not null (meaning there are subscribers)
            if (OnWeaponEquipped != null)
                OnWeaponEquipped(weapon);
        }

        // Invokes OnWeaponAttack event
        public void TriggerOnWeaponAttack(Weapon weapon)
        {
            // If the event is not null (meaning there are subscribers)
            if (OnWeaponAttack != null)
                OnWeaponAttack(weapon);
        }

        // Invokes OnWeaponAmmoChanged event
        public void TriggerOnWeaponAmmoChanged(IAmmoHandler ammoHandler)
        {
            // If the event is not null (meaning there are subscribers)
            if (OnWeaponAmmoChanged != null)
                OnWeaponAmmoChanged(ammoHandler);
        }

        // Invokes OnWeaponWheelOpened event
        public void TriggerOnWeaponWheelOpened()
        {
            // If the event is not null (meaning there are subscribers)
            if (OnWeaponWheelOpened != null)
                OnWeaponWheelOpened();
        }

        // Invokes OnWeaponWheelClosed event
        public void TriggerOnWeaponWheelClosed()
        {
            // If the event is not null (meaning there are subscribers)
            if (OnWeaponWheelClosed != null)
                OnWeaponWheelClosed();
        }
    }
}
