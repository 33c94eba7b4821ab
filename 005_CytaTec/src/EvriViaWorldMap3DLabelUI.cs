/*
 * World-map overlay on the common layer that fades in and holds a label. Its town button plays a
 * click, then either closes the showing sub-stage info panel or sends the main controller to town.
 */
using UnityEngine;

public class EvriViaWorldMap3DLabelUI : EvriViaUI {
	[SerializeField]
	public UILabel label;

	public override EvriViaUI.Layer layer {
		get {
			return EvriViaUI.Layer.Common;
		}
	}

    public override EvriViaUI.ShowEffect showEff { get { return EvriViaUI.ShowEffect.Fade; } }

    public void OnBtn_ToTown() {
        SoundManager.PlaySFX("Click");
        EvriViaUI worldMap = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo);
        if (worldMap != null && worldMap.isShowing) {
            worldMap.Back();
        } else {
            if (EvriViaMain.instance != null) {
                EvriViaMain.instance.GoTown();
            }
        }
    }
}
