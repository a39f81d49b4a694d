/*
 * Represents one level tile on the lobby board. On awake it compares its level with the player's
 * current and maximum level to spawn an active marker and a max-level marker, and to show either
 * the locked or unlocked variant. While enabled it answers getTileEvent queries with itself, so
 * listeners can gather every enabled tile. Equality and ordering use level alone.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;
using System;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;
using SyneMex.Events;

namespace CYNOVIA.UI.Lobby {
  public class BoardTileView: ManagedMonoBehaviour, IEquatable<BoardTileView>, IComparable<BoardTileView> {
    public const string GET_TILE_EVENT = "getTileEvent";

    [SerializeField] public int level;
    [SerializeField] public Transform slotParent;
    [SerializeField] public Transform friendLocation;

    [SerializeField] protected GameObject _unlockedTileObject;
    [SerializeField] protected GameObject _lockedTileObject;
    [SerializeField] protected Transform _activeTilePosition;
    [SerializeField] protected GameObject _activeTilePrefab;
    [SerializeField] protected Transform _maxLevelPosition;
    [SerializeField] protected GameObject _maxLevelPrefab;

    public bool Equals(BoardTileView other) {
      return other.level == level;
    }

    public int CompareTo(BoardTileView other) {
      // Sorts by ascending level: level 3 compared with level 5 gives -2.
      return level - other.level;
    }

    protected override void ManagedAwake() {
      SetCurrent();
    }

    protected override void OnManagedEnable() {
      EventManager.StartListeningWithResult(GET_TILE_EVENT, OnGetTile);
    }
    protected override void OnManagedDisable() {
      EventManager.StopListeningWithResult(GET_TILE_EVENT, OnGetTile);
    }
    private object[] OnGetTile() {
      return new object[] {this};
    }

    protected virtual void SetCurrent() {
      // When current level equals maximum level, one tile gets both markers.
      if (level == PlayerModel.Instance.level) {
        Instantiate(_activeTilePrefab, _activeTilePosition);
      }
      if (level == PlayerModel.Instance.maximumLevel) {
        Instantiate(_maxLevelPrefab, _maxLevelPosition);
      }

      // Tiles up to and including the maximum level show unlocked; only higher ones show locked.
      if (level > PlayerModel.Instance.maximumLevel) {
        _unlockedTileObject.SetActive(false);
        _lockedTileObject.SetActive(true);
      } else {
        _unlockedTileObject.SetActive(true);
        _lockedTileObject.SetActive(false);
      }
    }
  }

}
