/// <summary>
/// Hole shapes of EvriViaTransparentHoleEffect.AddHole: the scenario UI passes (int)EvriViaScenarioUI.FocusType.
/// </summary>
public static class EvriViaTransparentHole
{
    public const int TYPE_CIRCLE = (int)EvriViaScenarioUI.FocusType.Circle;
    public const int TYPE_RECT = (int)EvriViaScenarioUI.FocusType.Rect;
}
