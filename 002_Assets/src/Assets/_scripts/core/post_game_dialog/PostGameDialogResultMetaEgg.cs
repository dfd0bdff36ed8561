// The egg the theme incubates: its type, its exp before and after the song, the exp it hatches at, and the guardian
// it hatched into (null while it incubates).
public struct PostGameDialogResultMetaEgg
{
    public bool isHatching;
    public int hatchingEggType;
    public int eggOldExp;
    public int eggNewExp;
    public int hatchExp;
    public string hatchedGuardianInstanceId;
}
