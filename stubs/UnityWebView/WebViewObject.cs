// Stand-in for unity-webview's WebViewObject (a native web view over the game): no page is shown here; it
// keeps the callback, margins, visibility and URL it is given, and logs the URL it is asked to open.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public Action<string> callback { get; private set; }
    public int marginLeft, marginTop, marginRight, marginBottom;
    public bool visibility { get; private set; }
    public string url { get; private set; }

    public void Init(Action<string> cb) { callback = cb; }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        marginLeft = left;
        marginTop = top;
        marginRight = right;
        marginBottom = bottom;
    }

    public void SetVisibility(bool v) { visibility = v; }

    public void LoadURL(string url) { this.url = url; Debug.Log("WebViewObject: LoadURL " + url); }
}
