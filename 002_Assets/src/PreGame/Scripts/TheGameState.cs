// Where the game session stands.
public enum TheGameState
{
    None,
    Loading,
    InGame,
    Summary,
    OffGame
}
