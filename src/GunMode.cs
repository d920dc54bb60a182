// weapon kinds
public enum GunMode
{
    Gun,
    Chainsaw,
    MiniGun,
    Flamer
}
