namespace MobileFPS
{
    // A weapon that uses ammo (clip and stock).
    public interface IAmmoHandler
    {
        // The weapon this ammo belongs to
        Weapon targetWeapon { get; }
        // Rounds in the current clip
        int currentAmmoInClip { get; }
        // Rounds held besides the current clip
        int currentAmmoInStock { get; }
        // How many rounds fit in a clip
        int clipSize { get; }
        // How many rounds can be held in stock
        int stockSize { get; }

        // Adds ammo to the stock, addedAmmo is the amount actually taken
        void AddAmmo(int amount, out int addedAmmo);
    }
}
