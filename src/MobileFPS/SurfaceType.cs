namespace MobileFPS
{
    // What a damageable object is made of, used for the impact effects.
    public enum SurfaceType
    {
        Generic,
        Metal,
        Wood,
        HumanSkin,
        SpiderSkin
    }
}
