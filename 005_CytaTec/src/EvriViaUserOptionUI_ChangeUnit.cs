/*
 * Lists the user's units as toggle slots, marks the one equal to the stored representative unit,
 * and scrolls it into view. Refresh reuses slot objects kept in _slots, creates more only when
 * there are more units, and deactivates any surplus. Each slot's name carries the unit seq after a
 * fixed prefix, and OK reads the active toggle in the toggle group, parses that seq back and sends
 * it to the server when it differs from the stored one. Local data, the parent option screen's
 * character image and the user info panel are updated only after a "0" response code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaUserOptionUI_ChangeUnit : EvriViaUI
{
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject slotPrefab;

    List<GameObject> _slots = new List<GameObject>();

    public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }

    /// <summary>
    /// Used to build slot names in Refresh and stripped again in OK.
    /// </summary>
    const string T_PREFIX = "unit_";
    /// <summary>
    /// OK finds the selection by this group number, so the slot toggles must belong to group 20.
    /// </summary>
    const int UNIT_GROUP = 20;

    public override void Show()
    {
        base.Show();
        Refresh();
    }

    public void Refresh()
    {
		// The template stays hidden; clones made from it are switched on at 147.
		slotPrefab.SetActive(false);

        List<UdUnit> units = new List<UdUnit>(DataManager.instance.UdUnitInfo.Values);
        // Sorting by unitId gives a fixed order no matter how the dictionary enumerates its
        // values.
        units.Sort((UdUnit a, UdUnit b) => {
            return a.unitId.CompareTo(b.unitId);
        });

        long unitId = DataManager.instance.UdUserInfo.userDelegateUnit;
        UIToggle activeToggle = null;
        // Loops to the larger count so surplus pooled slots are hidden; for example, 5 slots and 3
        // units deactivates slots 3 and 4.
        for(int i = 0, imax = Mathf.Max(units.Count, _slots.Count); i < imax; ++i) {
            if(i < units.Count) {
                var udUnit = DataManager.instance.GetUdUnit(units[i].unitSeq);
                string thumbName = udUnit.GetIconName();
				       
				GameObject slot = null;
				if(i < _slots.Count) {
					slot = _slots[i];
				}
				else {
					slot = NGUITools.AddChild(grid.gameObject, slotPrefab.gameObject);
					_slots.Add(slot);
				}
                
				slot.SetActive (true);
				// OK() parses the unit seq back out of this name after the prefix, so the prefix
				// and numeric suffix must stay in step with that parse.
				slot.name = string.Format("{0}{1:00000}", T_PREFIX, units[i].unitSeq);

                // SetupInfo 함수로는 커스텀 정보를 셋업할 수 없으니, 직접 컨트롤한다.
                Transform transform = slot.transform;

                Transform thumbTransform = transform.Find("Sprite_Image");
                if(thumbTransform != null) {
                    UI2DSprite thumb = thumbTransform.GetComponent<UI2DSprite>();
                    if(thumb != null) {
                        thumb.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(thumbName);
                    }
                }

                UIToggle toggle = slot.GetComponent<UIToggle>();
                if(toggle != null) {
                    // instantTween is forced on so clearing the toggle does not animate, then
                    // restored to its earlier value.
                    bool backup = toggle.instantTween;
                    toggle.instantTween = true;
                    // Every slot is cleared first, so a toggle left on by an earlier Refresh
                    // cannot stay selected.
                    toggle.Set(false, true);
                    toggle.instantTween = backup;


                    // Compares the stored representative unit with unitSeq, not unitId.
                    if(unitId == units[i].unitSeq) {
                        activeToggle = toggle;
                    }
                }
            }
            else {
                _slots[i].SetActive(false);
            }
        }

        // With the representative unit not among the slots (none chosen yet, or not owned) no slot
        // is chosen and the view stays at the top.
        if(activeToggle != null) {
            activeToggle.Set(true, true);
        }

        // Grid layout and scroll reset must come before the position and bounds reads below.
        grid.Reposition();
        scrollView.ResetPosition();

        Bounds bounds = scrollView.bounds;
        Vector4 clip = scrollView.panel.finalClipRegion;
        Vector3 pos = activeToggle != null ? activeToggle.transform.localPosition : Vector3.zero;
        // Scrolls only when content is taller than the clip area. Example: bounds height 800 and
        // clip height 500 allow 300; a slot at y -420 moves min(420, 300) = 300. With no selection
        // pos is zero and nothing moves.
        if(bounds.size.y - clip.w > 0f) {
            scrollView.MoveRelative(new Vector3(0f, Mathf.Min(Mathf.Abs(pos.y), bounds.size.y - clip.w), 0f));
        }
    }

    public void ClickSound()
    {
        SoundManager.PlaySFX("Click");
    }

    public void OK()
    {
        SoundManager.PlaySFX("Click");

        UIToggle toggle = UIToggle.GetActiveToggle(UNIT_GROUP);
        if(toggle != null) {
            // For example, "unit_00042" minus its 5-character prefix gives "00042", which parses
            // to 42; a name without a numeric suffix makes int.Parse throw.
            int unitId = int.Parse(toggle.name.Remove(0, T_PREFIX.Length));
            // An unchanged choice just closes, with no request.
            if(unitId != DataManager.instance.UdUserInfo.userDelegateUnit) {
                NetworkManager.ModifyUserDelegateUnit(DataManager.instance.UdUserInfo.sNo, unitId, 
                                                      delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
                    var data = res.GetData<NetworkManager.ModifyUserDelegateUnitResult>();
                    if(data.Code.Equals("0")) {
                        DataManager.instance.UdUserInfo.userDelegateUnit = unitId;
                        Hide();

                        // Requires this panel to sit under an EvriViaUserOptionUI.
                        GetComponentInParent<EvriViaUserOptionUI>().LoadCharacterImage(unitId);
                        EvriViaUserInfoUI userInfo = EvriViaUIManager.Inst.GetUI<EvriViaUserInfoUI>(EvriViaUIManager.Kind.Common_UserInfo);
                        if(userInfo != null) {
                            userInfo.Refresh();
                        }
                    }
                    else {
                        // Any other code goes to APIError and the panel stays open.
                        NetworkManager.APIError(data.Code, string.Empty);
                        return;
                    }
                });
            }
            else {
                Hide();
            }
        }
        else {
            Debug.LogError("Couldn't find active toggle.");
            Hide();
        }
    }
}
