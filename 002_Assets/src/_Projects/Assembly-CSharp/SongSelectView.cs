// How the uGUI song select lays out its songs.
public enum SongSelectView
{
    Grid,
    List
}
