/// <summary>
/// Menu button for a theme pack: a pack button with nothing of its own.
/// </summary>
public class ThemePackButton : PackButton
{
}
