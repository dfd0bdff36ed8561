// The achievement dialog under its older name, which GlobalManager's prefab and the home menu still use.
public class AchievementCompleteDialog : AchievementCompleteDialogNewUI
{
}
