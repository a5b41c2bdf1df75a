/// <summary>
/// The screen that holds the recorded videos.
/// </summary>
public class PlaybackMenu : UIState
{
}
