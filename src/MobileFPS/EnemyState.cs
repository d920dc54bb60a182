namespace MobileFPS
{
    // The states of a monster. None is first, so the entry code of every state
    // runs on the first change.
    public enum EnemyState
    {
        None,
        Idle,
        Patrol,
        Chasing,
        Attack,
        Scream
    }
}
