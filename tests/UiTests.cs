using UnityEngine;
using Xunit;

// The options' switches, tapped through the host as a player would.
public class UiTests : HostFixture
{
    [Fact]
    public void AnOptionSwitchWritesItsKey()
    {
        StartAfterTutorial();
        bool before = PlayerPrefs.GetInt("BGM_ON", 1) > 0;

        Tap("OptionButton");
        Run("tap BGMToggle");

        Assert.Equal(before ? 0 : 1, PlayerPrefs.GetInt("BGM_ON", 1));
        Assert.Equal(!before, AudioManager.Instance.IsBGMOn);
    }
}
