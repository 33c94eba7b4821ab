/// <summary>
/// Drags the UIReuseScrollView a reused cell sits in (NGUI's UIDragScrollView finds the scroll
/// view in the cell's parents); lists turn it off while a cell itself is being dragged out.
/// </summary>
public class UIReuseDragScrollView : UIDragScrollView
{
}
