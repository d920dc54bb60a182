namespace MobileFPS
{
    // The foot that steps.
    public enum Foot
    {
        Left,
        Right
    }
}
