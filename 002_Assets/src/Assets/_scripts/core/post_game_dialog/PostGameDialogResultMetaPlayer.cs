// The player's exp before and after the song.
public struct PostGameDialogResultMetaPlayer
{
    public int playerOldExp;
    public int playerNewExp;
}
