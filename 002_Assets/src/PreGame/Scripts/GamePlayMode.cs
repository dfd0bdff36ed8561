// How a song is played: the standard game or Thapster mode (counted from None, 0).
public enum GamePlayMode
{
    None,
    Standard,
    Thapster,
    Unavailable
}
