namespace MobileFPS
{
    // How the mob spawner spawns the monsters.
    public enum MonsterSpawnMethod
    {
        Wave,
        Once,
        Constant
    }
}
