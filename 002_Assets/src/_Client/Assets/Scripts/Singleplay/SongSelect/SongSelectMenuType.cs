// What an entry of the song-select side menu opens.
public enum SongSelectMenuType {
    YoutubeRequest,
    Event
}
