// Marks the classes that MidiComposer adds to itself as its components.
public interface IComposerComponent
{
}
