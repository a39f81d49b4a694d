using CYNOVIA.Models;
using CYNOVIA.Utils;
using CYNOVIA.ProcessManagement;
using TMPro;
using UnityEngine;

namespace CYNOVIA.UI.Lobby
{
    ///<summary>
    ///This class is the view component for the property tiles in the lobby world view.
    ///Manages animations and feedback prior and after completion of individual tiles.
    ///Manages effects for new tiles, colored matching tiles, shine and house/hotels placeholders 
    ///and house/hotels sprites
    ///</summary>
    public class PropertyTileView : BoardTileView
    {
        ///<summary>
        ///A unique base 10 number that is used to identify a group of tiles with same colors
        ///Obsolete
        ///</summary>
        [SerializeField] protected string _propertyId;

        ///<summary>
        ///Text display on tile
        ///</summary>
        [SerializeField] protected string _tileText;
        ///<summary>
        ///Material of tile color
        ///</summary>
        [SerializeField] protected Material _tileColor;
        ///<summary>
        ///Textmesh for updating the tiles text (activeText)
        ///</summary>
        [SerializeField] protected TextMeshProUGUI _activeTextDisplay;
        ///<summary>
        ///Renderer for setting the tiles color (activeColor)
        ///Obsolete
        ///</summary>
        [SerializeField] protected MeshRenderer _activeColor;
        ///<summary>
        ///Textmesh for updating the tiles text (inactiveText)
        ///</summary>
        [SerializeField] protected TextMeshProUGUI _inactiveTextDisplay;
        ///<summary>
        ///Renderer for setting the tiles color (inactiveColor)
        ///Obsolete
        ///</summary>
        [SerializeField] protected MeshRenderer _inactiveColor;
        ///<summary>
        ///GameObject signifying possibility to add house/hotels on matched group
        ///placed in scene, but hidden until required
        ///</summary>
        [SerializeField] protected GameObject _placeHolder;
        ///<summary>
        ///GameObject signifying house with no hotel on matched group of tiles
        ///placed in scene, but hidden until required
        ///</summary>
        [SerializeField] protected GameObject _house1;
        ///<summary>
        ///GameObject signifying houses & no hotel on matched group of tiles
        ///placed in scene, but hidden until required
        ///</summary>
        [SerializeField] protected GameObject _house2;
        ///<summary>
        ///GameObject signifying three houses & no hotel on matched group of tiles
        ///placed in scene, but hidden until required
        ///</summary>
        [SerializeField] protected GameObject _house3;
        ///<summary>
        ///GameObject signifying four houses & no hotel on matched group of tiles
        ///placed in scene, but hidden until required
        ///</summary>
        [SerializeField] protected GameObject _house4;
        ///<summary>
        ///GameObject signifying a hotel on matched group of tiles
        ///placed in scene, but hidden until required
        ///</summary>
        [SerializeField] protected GameObject _hotel;

        protected override void ManagedAwake()
        {
            if (_placeHolder != null)
            {
                _placeHolder.SetActive(false);
            }

            SetTileDisplayText();
            SetMaterial();
            base.ManagedAwake();
        }

        private void SetTileDisplayText()
        {
            if (!string.IsNullOrEmpty(_tileText))
            {
                //We want to show enter as a line break in unity
                string modifiedText = _tileText.Replace("\\n", "\n");
                _activeTextDisplay.SetText(modifiedText);
                _inactiveTextDisplay.SetText(modifiedText);
            }
        }

        private void SetMaterial()
        {
            if (_tileColor != null)
            {
                _activeColor.material = _tileColor;
                _inactiveColor.material = _tileColor;
            }
        }

        protected override void SetCurrent()
        {
            if (level == PlayerModel.Instance.level)
            {
                _unlockedTileObject.SetActive(true);
                _lockedTileObject.SetActive(false);
            }
            else
            {
                _unlockedTileObject.SetActive(false);
                _lockedTileObject.SetActive(true);
            }
        }
    }
}
