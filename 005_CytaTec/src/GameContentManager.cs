using UnityEngine;

/// <summary>
/// Layer numbers of the game content: the "Adventure" layer that units' avoidance and the focus-hole camera use.
/// </summary>
public static class GameContentManager
{
    public static readonly int LAYER_ADVENTURE = LayerMask.NameToLayer("Adventure");
}
