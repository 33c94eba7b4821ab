using System;
using System.Collections;
using System.Reflection;

/// <summary>The game's static state that a launch of the app starts without and that a test class before this one may
/// have left: NetworkManager's call queue (a call in flight would hold every later one), a game-data load in flight
/// (it would refuse every later one), and the resource manager's bundles, loaded or still loading; the unit markers of a
/// battle left without its scene unloaded.</summary>
static class NewLaunch
{
    public static void Reset()
    {
        foreach (var name in new[] { "_nowAPICall", "_nonce", "_waitingAPICallResponse", "_queue" })
        {
            var field = typeof(NetworkManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
            field.SetValue(null, name == "_queue" ? Activator.CreateInstance(field.FieldType) : null);
        }
        typeof(GameDataLoader).GetField("_loadingGameData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        EvriViaResourceManager.Cleanup();
        ((IDictionary)typeof(EvriViaResourceManager).GetField("_assetBundleLoadStates", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        ((IList)typeof(EvriViaUnitSelectHUD).GetField("_list", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
    }
}
