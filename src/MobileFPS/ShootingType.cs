namespace MobileFPS
{
    // Single fires once a press, Auto keeps firing while the button is held.
    public enum ShootingType
    {
        Single,
        Auto
    }
}
