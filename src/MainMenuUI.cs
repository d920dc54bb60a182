using UnityEngine;

// main menu boosts
public class MainMenuUI : MonoBehaviour
{

    // Boosts
    public static bool ammoBoostActive;
    public static bool slowZombieActive;
}
