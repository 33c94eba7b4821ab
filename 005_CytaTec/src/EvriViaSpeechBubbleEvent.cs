/*
 * UI element that always reports the Background layer.
 */
using UnityEngine;

public class EvriViaSpeechBubbleEvent : EvriViaUI
{
	public UIWidget container;

	public override Layer layer
	{
		get
		{
			return Layer.Background;
		}
	}
}
