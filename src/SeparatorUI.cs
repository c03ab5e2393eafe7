// The line between the title bar and the screen below it.
public class SeparatorUI : BaseUI
{
}
