namespace MobileFPS
{
    // The side a target belongs to, targets of the same group don't attack each other.
    public enum TargetGroup
    {
        Player,
        Monsters
    }
}
