namespace MobileFPS
{
    // Anything that has health and can be hit (player, monsters, barrels, crates...).
    public interface IDamageable
    {
        // The current health of this object
        float health { get; }
        // What this object is made of, used for the impact effects
        SurfaceType surfaceType { get; }

        // Takes the given amount of damage from the health
        void ReceiveDamage(float damage);
    }
}
