/// <summary>
/// The main menu screen.
/// </summary>
public class MainMenu : UIState
{
}
