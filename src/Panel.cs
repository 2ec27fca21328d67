/*
 * Base component for UI panels: each carries a Type from the enum below, popup flags and an
 * optional filter image object.
 */
using UnityEngine;

public class Panel : MonoBehaviour
{
    public Type panelType;
    public bool isAlwaysPopup;
    [HideInInspector]
    public bool isCurrentlyPopup;
    public GameObject filterImage;

    /// <summary>
    /// Unity serializes enum fields by their integer value, so renumbering these would change what
    /// saved panelType settings mean.
    /// </summary>
    public enum Type
    {
        None = 0,
        Game = 10,
        TimeOut = 20,
        Objective = 30,
        Main = 40,
        Tutorial = 50,
        Rate = 60,
        Settings = 70,
        Revive = 80,
        Screenshot = 90,
        Skins = 100,
        SkinUnlock = 110,
        ConnectionLost = 120,
        LevelUp = 130,
        WatchSkinAdPanel = 140,
        TrySkinPanel = 150,
        LockUI = 160,
        Empty = 170,
        First = 180,
    }
}
