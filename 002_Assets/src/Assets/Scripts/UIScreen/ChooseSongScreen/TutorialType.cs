/// <summary>
/// The menu tutorials; each name also forms its prefab path and its done key.
/// </summary>
public enum TutorialType
{
    BasicGamePlayConfirm,
    MainMenu,
    PreGameDialog,
    BuySong
}
