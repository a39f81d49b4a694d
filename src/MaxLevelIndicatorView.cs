/*
 * Toggles an icon's visibility: hidden when the indicator appears occupied, shown when normal.
 */
using CYNOVIA.DataModels;
using CYNOVIA.ProcessManagement;
using SyneMex.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MaxLevelIndicatorView : ManagedMonoBehaviour {

    [SerializeField]
    protected Image _icon;

    public void AppearOccupied()
    {
        _icon.gameObject.SetActive(false);
    }

    public void AppearNormal()
    {
        _icon.gameObject.SetActive(true);
    }

    /// <summary>
    /// Click handler with no effect.
    /// </summary>
    public void OnClicked()
    {
        
    }
}
