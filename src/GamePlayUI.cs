using UnityEngine;

// game screen state, kills and play time (on the "CanvasGame" object)
public class GamePlayUI : MonoBehaviour
{

    // Statics
    public static GameStatus gameStatus;
    public static int EnemysKill;

    // Fields
    public bool ContinueGameActive = true;
    public float mytime;

    // Game over state of the player
    public bool GameOver
    {
        get { return PlayerControl.GameOver; }
    }

    // Control
    void Update()
    {
        // Play time counts only while playing
        if (gameStatus == GameStatus.Playing)
        {
            mytime += Time.deltaTime;
        }
    }
}
