// A guardian of the band and its exp before and after the song.
public struct PostGameDialogResultMetaGuardianInstance
{
    public string guardianId;
    public string guardianInstanceId;
    public int guardianOldExp;
    public int guardianNewExp;
}
