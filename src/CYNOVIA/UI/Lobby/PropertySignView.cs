using CYNOVIA.ProcessManagement;
using TMPro;
using UnityEngine;

namespace CYNOVIA.UI.Lobby
{
    ///<summary>
    ///This class is the view component for the property tiles signage in the lobby world view.
    ///A MonoBehaviour attached to the property sign entity
    ///Manages display of property sign text
    ///</summary>
    public class PropertySignView : ManagedMonoBehaviour
    {
        ///<summary>
        ///Text display on sign
        ///</summary>
        [SerializeField] protected string _signText;
        ///<summary>
        ///Textmesh object for displaying the sign text
        ///</summary>
        [SerializeField] protected TMP_Text _textDisplay;

        protected override void ManagedAwake()
        {
            _textDisplay.SetText(_signText);
        }
    }
}
