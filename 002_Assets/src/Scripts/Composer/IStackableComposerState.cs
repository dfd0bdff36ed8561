// Marks a state whose successive changes merge into one undo step.
public interface IStackableComposerState
{
}
