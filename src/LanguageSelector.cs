/*
 * Stores references to two GameObjects and calls SetObj from Start; SetObj and OnDestroy have
 * empty bodies.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour
{
    public GameObject objEN;
    public GameObject objKR;

    private void Start()
    {
        SetObj();
    }

    private void OnDestroy()
    {
    }

    private void SetObj()
    {
    }
}
