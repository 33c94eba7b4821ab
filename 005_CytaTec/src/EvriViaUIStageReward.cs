/*
 * Fills a stage reward panel from quest data: gold and experience labels, then a grid of item
 * icons from a fixed drop set and an optional random drop set. Icon slots are built once from a
 * loaded template and kept in a list. Later calls reuse the slots by position and deactivate any
 * left over. The grid sorts alphabetically on slot names, which begin with the slot index, so the
 * display order follows the fill order.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaUIStageReward : MonoBehaviour
{
    public UISprite spriteGold;
    public UISprite spriteExp;
    public UILabel labelGold;
    public UILabel labelExp;
    public GameObject objItem;
    public UIGrid grid;

    /// <summary>
    /// Pool of slots parented to grid. Entry i is the i-th reward slot filled, and entries are
    /// never removed.
    /// </summary>
    List<InventoryItemSlot> _itemSlots = new List<InventoryItemSlot>();

    DataManager _dataManager { get { return DataManager.instance; } }
    
    public void SetReward(GdQuestBase gdQuestBase)
    {
        int exp = gdQuestBase.rewardRankExp;
        int gold = gdQuestBase.rewardGold;

        // An icon and its label show only for a positive amount. A zero or negative reward hides
        // both and leaves the label's old text in place.
        NGUITools.SetActive(spriteGold.cachedGameObject, (gold > 0));
        NGUITools.SetActive(labelGold.cachedGameObject, (gold > 0));
        NGUITools.SetActive(spriteExp.cachedGameObject, (exp > 0));
        NGUITools.SetActive(labelExp.cachedGameObject, (exp > 0));

        if (gold > 0)
        {
            // N0 adds group separators and no decimals, e.g. 12500 shows as 12,500 in an English
            // culture.
            labelGold.text = gold.ToString("N0");
        }

        if (exp > 0)
        {
            labelExp.text = exp.ToString("N0");
        }

        SetDropSet(gdQuestBase.itemDropSet, gdQuestBase.randomDropSet);
    }

    public void SetDropSet(int dropSetId, int randomDropSetId)
    {
        // objItem follows only the fixed drop set, so it is hidden when dropSetId is 0 even if a
        // random box is added.
        NGUITools.SetActive(objItem, (dropSetId != 0));

        InventoryItemSlot template = EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon");

        // index counts every slot used, valid or not. The random box therefore lands after all
        // fixed slots, and the tail loop knows where the unused slots begin.
        int index = 0;
        if (dropSetId != 0)
        {
            GdDropSet[] gdDropSets = _dataManager.GetGdDropSets(dropSetId);
            for (int i=0;i< gdDropSets.Length; i++)
            {
                string name = string.Empty;
                string description = string.Empty;
                string hint = string.Empty;

                GdDropSet gdDropSet = gdDropSets[i];
                InventoryItemSlot itemSlot = null;
                if (i < _itemSlots.Count)
                {
                    itemSlot = _itemSlots[i];
                }
                else
                {
                    itemSlot = NGUITools.AddChild(grid.gameObject, template.gameObject).GetComponent<InventoryItemSlot>();
                    itemSlot.SetSize(50);
                    _itemSlots.Add(itemSlot);
                }

                bool isVaild = true;
                
                // Types 1 and 6 read the item table and type 2 the equipment table. Any other type
                // still takes a slot but leaves it hidden.
                if (gdDropSet.dropType == 1 || gdDropSet.dropType == 6)
                {
                    GdItem gdItem = _dataManager.GdItemInfo[gdDropSet.dropId];
                    // A table entry whose id is 0 counts as missing, and its slot is hidden.
                    isVaild = !(gdItem.id == 0);

                    if(gdItem.itemType == (int)Defines.ItemType.SCROLL)
                    {
                        UdScroll udScroll = _dataManager.GetUdScroll(gdItem.id);
                        // A scroll whose id matches the user's scroll record is left out of the
                        // shown rewards.
                        if (udScroll.scrollId == gdItem.id)
                        {
                            isVaild = false;
                        }
                    }
                    
                    if (isVaild)
                    {
                        itemSlot.SetItem(gdItem, -1, false);
                        name = gdItem.name;
                        description = gdItem.description;
                        hint = EvriViaConfiguration.isTestBuild ? "id : " + gdItem.id : string.Empty;
                    }
                }
                else if (gdDropSet.dropType == 2)
                {
                    GdEquip gdEquip = _dataManager.GdEquipInfo[gdDropSet.dropId];
                    isVaild = !(gdEquip.id == 0);

                    if (isVaild)
                    {
                        itemSlot.SetItem(gdEquip, 0, false, 0, false);
                        name = gdEquip.equipName;
                        hint = EvriViaConfiguration.isTestBuild ? "id : " + gdEquip.id : string.Empty;
                    }
                }
                else
                {
                    isVaild = false;
                }
                
                // The zero-padded index comes first so the alphabetic sort keeps fill order. For
                // example, index 3 with drop id 1201 gives item(#003,1201).
                itemSlot.name = string.Format("item(#{0:000},{1})", index, gdDropSet.dropId);

                NGUITools.SetActive(itemSlot.gameObject, isVaild);

                ++index;
            }
        }

        if (randomDropSetId != 0)
        {
            string name = LocalizationManager.GT_Etc("randombox");
            string description = LocalizationManager.GT_Etc("randombox_desc");
            string hint = string.Empty;

            InventoryItemSlot itemSlot = null;
            if (index < _itemSlots.Count)
            {
                itemSlot = _itemSlots[index];
            }
            else
            {
                itemSlot = NGUITools.AddChild(grid.gameObject, template.gameObject).GetComponent<InventoryItemSlot>();
                itemSlot.SetSize(50);
                _itemSlots.Add(itemSlot);
            }

            itemSlot.name = string.Format("item(#{0:000},{1})", index, randomDropSetId);

            itemSlot.SetRandomBox(randomDropSetId);
            NGUITools.SetActive(itemSlot.gameObject, true);
            
            ++index;
        }

        // Slots left over from an earlier call with more rewards are turned off. Because
        // hideInactive is set, the layout then skips them.
        for (int i = index; i < _itemSlots.Count; ++i)
        {
            _itemSlots[i].gameObject.SetActive(false);
        }

        if (dropSetId != 0 || randomDropSetId != 0)
        {
            grid.sorting = UIGrid.Sorting.Alphabetic;
            grid.hideInactive = true;
            grid.repositionNow = true;
            grid.Reposition();
        }
    }
}
