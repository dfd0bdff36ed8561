// Whether a post-game guardian slot shows a guardian.
public enum PostGameDialogGuardianInstanceItemState
{
    Empty,
    Guardian
}
