namespace MobileFPS
{
    // Why the health of an entity changed.
    public enum HealthChangeType
    {
        DirectDamage,
        DirectRestore,
        Regeneration,
        FallDamage
    }
}
