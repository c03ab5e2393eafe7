/*
 * A ButtonUI with an extra star object, toggled through ShowStarObj.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeButtonUI : ButtonUI
{
    public GameObject starObj;

    public void ShowStarObj(bool show)
    {
        starObj.SetActive(show);
    }
}
