/*
 * Plays the reveal of a single gacha result. SetData stops any running reveal, hides the buttons
 * and starts a coroutine that shows the star grade and name at once, loads the unit or equipment
 * model after a short delay, and shows the buttons last.
 */
using UnityEngine;
using System.Collections;

public class EvriViaUIResult : EvriViaUI
{
    public UILabel name;
    public GameObject panelSingle;
    public GameObject[] starGrade;
    public Transform objParent;
    public GameObject buttons;
    float _startDelay = .2f;
    float _buttonShowDelay = 1.5f;
    private void _Init()
    {
        this.StopAllCoroutines();

        buttons.SetActive(false);
    }
    public void SetData(UdEquip equip)
    {
        this._Init();
        // The coroutine picks its branch by which of the two ids is positive, checking the unit
        // first.
        base.StartCoroutine(_ShowGachaResult(new UdUnit(), equip));
    }
    

    public void SetData(UdUnit udUnit)
    {
        this._Init();
        base.StartCoroutine(_ShowGachaResult(udUnit, new UdEquip()));
    }

    IEnumerator _ShowGachaResult(UdUnit udUnit, UdEquip udEquip)
    {
        foreach (GameObject star in starGrade)
        {
            star.gameObject.SetActive(false);
        }

        if (udUnit.unitId > 0)
        {
            // Grades are 1-based, so grade 1 lights starGrade[0].
            var starAni = starGrade[udUnit.unitGrade - 1];
            starAni.gameObject.SetActive(true);
            name.text = udUnit.GetUnitName();
        }
        else if (udEquip.equipId > 0)
        {
            var starAni = starGrade[udEquip.grade - 1];
            starAni.gameObject.SetActive(true);
            name.text = udEquip.GetName();
        }

        yield return new WaitForSeconds(_startDelay);

        // Read before the load, so the new model can be put onto the parent's layer.
        int layer = objParent.gameObject.layer;

        if (objParent.childCount > 0)
            NGUITools.DestroyChildren(objParent);

        if (udUnit.unitId > 0)
        {
            EvriViaGacha.CreateCharacter(udUnit.unitId, objParent, delegate (GameObject unit)
            {
                if (unit != null)
                {
                    NGUITools.SetChildLayer(objParent, layer);
                    unit.SetActive(true);

                    Animation animation = unit.GetComponent<Animation>();
                    if (animation != null)
                    {
                        animation.Play("attack_01");
                        // When the gacha voice line returns null, the attack voice plays instead.
                        if (GlobalFunc.PlayVoice(udUnit.unitId, "Gacha_00", 0.8f) == null)
                        {
                            GlobalFunc.PlayVoice(udUnit.unitId, "Battle_Attack_02", 0.8f);
                        }

                        // The idle loop is queued to start after the attack clip finishes.
                        animation.PlayQueued("idle_01").wrapMode = WrapMode.Loop;
                    }
                }
            });
        }
        else if (udEquip.equipId > 0)
        {
            EvriViaGacha.CreateEquipment(udEquip.equipId, objParent, delegate (GameObject equip)
            {
                if (equip != null)
                {
                    NGUITools.SetChildLayer(objParent, layer);
                    equip.SetActive(true);
                }
            });
        }

        // Timed from the load request, not from the model callback.
        yield return new WaitForSeconds(_buttonShowDelay);
        buttons.SetActive(true);
    }
}
