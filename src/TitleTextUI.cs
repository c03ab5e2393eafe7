// The game's big title, shown over the first stage after start.
public class TitleTextUI : BaseUI
{
}
