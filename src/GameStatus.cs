// game states
public enum GameStatus
{
    Playing,
    Paused,
    Finished
}
