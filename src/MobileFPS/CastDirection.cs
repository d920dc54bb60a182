namespace MobileFPS
{
    // Which way the movement script casts, to check the space above or the ground below.
    public enum CastDirection
    {
        Above,
        Below
    }
}
