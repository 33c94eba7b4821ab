/*
 * Finds a child of the first NGUI root by transform path and, if it holds a UIScrollView, sets
 * that view's drag amount along its movement axis to the configured scroll value. The target may
 * be written in call form: its parameter part is used as the path when present, otherwise the name
 * part is used.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UIスクロールのシナリオコマンド
/// </summary>
public class EvriViaScenarioCommandUIScroll : EvriViaScenarioEvent
{
    public float scroll = 0;

    public string target = string.Empty;

    public EvriViaScenarioCommandUIScroll()
    {
    }

    public override void Run()
    {
        if (string.IsNullOrEmpty(this.target))
        {
            return;
        }

        var root = UIRoot.list[0];
        string funcStr;
        string paramStr;
        EvriViaScenarioCommandManager.SplitFuncNameAndParameters(target, out funcStr, out paramStr);
        string key = paramStr;
        if (string.IsNullOrEmpty(paramStr))
        {
            key = funcStr;
        }
        var obj = root.transform.Find(key);
        if (obj != null)
        {
            var scroll = obj.GetComponent<UIScrollView>();
            if (scroll != null)
            {
                var pivotOffset = NGUIMath.GetPivotOffset(scroll.contentPivot);
                if (scroll.movement == UIScrollView.Movement.Horizontal)
                {
                    // Horizontal views take scroll directly as x and keep y at the content pivot.
                    // SetDragAmount is called first without and then with a scrollbar update.
                    scroll.SetDragAmount(this.scroll, pivotOffset.y, false);
                    scroll.SetDragAmount(this.scroll, pivotOffset.y, true);
                }
                else if (scroll.movement == UIScrollView.Movement.Vertical)
                {
                    // For vertical views, y is offset from 1 minus the pivot y. With a top pivot,
                    // where y is 1, a scroll of 0.3 gives a drag amount of 0.3.
                    scroll.SetDragAmount(pivotOffset.x, 1f - pivotOffset.y + this.scroll, false);
                    scroll.SetDragAmount(pivotOffset.x, 1f - pivotOffset.y + this.scroll, true);
                }
            }
        }
    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("target") && dict["target"] != null)
        {
            this.target = dict["target"].ToString();
        }
        if (dict.ContainsKey("scroll") && dict["scroll"] != null)
        {
            // This parse uses the current culture, and scroll becomes 0 when the text does not
            // parse.
            float.TryParse(dict["scroll"].ToString(), out this.scroll);
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var ret = base.ToDictionary();
        ret["target"] = this.target;
        ret["scroll"] = this.scroll;
        return ret;
    }
}
