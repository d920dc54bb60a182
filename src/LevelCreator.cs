using UnityEngine;

// level zombies
public class LevelCreator : MonoBehaviour
{

    // Zombies alive
    public static int zombieCount;
}
