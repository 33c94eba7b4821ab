// Stand-in for Loom (the main-thread dispatcher snippet): Initialize, called on the main thread, makes
// the dispatcher object; QueueOnMainThread may be called from any thread and its actions run in the
// dispatcher's Update, on the engine's frame loop, in the order queued.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
    static Loom _current;
    static readonly List<Action> _queue = new List<Action>();

    public static void Initialize()
    {
        if (_current != null) return;
        var go = new GameObject("Loom");
        DontDestroyOnLoad(go);
        _current = go.AddComponent<Loom>();
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (_queue) _queue.Add(action);
    }

    void Update()
    {
        Action[] actions;
        lock (_queue)
        {
            actions = _queue.ToArray();
            _queue.Clear();
        }
        foreach (var action in actions)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
