/*
 * Shows a paged tutorial tip: Set picks the images for a TutorialType, and OnClickNext pages
 * through them. Closing refreshes the player's attendance status from the server before hiding the
 * popup, and opens the attendance popup when the server reports attendance is due.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class EvriViaTutorialTownTip : EvriViaUI
{
    public enum TutorialType
    {
        None,
        Town,
        Intrusion,

        End,
    }

    public UITexture texture;
    public GameObject goBtn;

    public UILabel labelPage;
    public UILabel labelOk;

    public UISprite spriteNext;

    private TutorialType type;

    private List<Texture> list = new List<Texture>();

    /// <summary>
    /// 1-based page index; the texture shown is list[nowPage - 1].
    /// </summary>
    private int nowPage = 1;

    public void Set(TutorialType type)
    {
        this.type = type;

        list.Clear();
        nowPage = 1;

        // Town has one page and hides goBtn; Intrusion has three pages and shows it. Other types
        // add no pages.
        switch (type)
        {
            case TutorialType.Town:
                list.Add(Resources.Load("PopupTip/PopupTip_town") as Texture);
                goBtn.SetActive(false);
                break;

            case TutorialType.Intrusion:
                list.Add(Resources.Load("PopupTip/PopupTip_boss_intrude01") as Texture);
                list.Add(Resources.Load("PopupTip/PopupTip_boss_intrude02") as Texture);
                list.Add(Resources.Load("PopupTip/PopupTip_boss_intrude03") as Texture);
                goBtn.SetActive(true);
                break;
        }

        texture.mainTexture = list[nowPage - 1] as Texture;

        // With several pages, the next arrow is shown and OK stays hidden until the last page.
        bool isNext = list.Count > 1;

        nowPage = 1;
        spriteNext.gameObject.SetActive(isNext);
        labelOk.gameObject.SetActive(!isNext);

        // Example: Intrusion starts at 1/3.
        labelPage.text = string.Format("{0}/{1}", nowPage, list.Count);
    }

    /// <summary>
    /// Example with three pages: from page 2, a click shows page 3 and swaps the arrow for OK; the
    /// next click goes past the count and closes.
    /// </summary>
    public void OnClickNext()
    {
        nowPage++;

        if (nowPage > list.Count)
        {
            OnClose();
            return;
        }

        if (nowPage == list.Count)
        {
            spriteNext.gameObject.SetActive(false);
            labelOk.gameObject.SetActive(true);
        }
        texture.mainTexture = list[nowPage - 1] as Texture;
        labelPage.text = string.Format("{0}/{1}", nowPage, list.Count);
    }

    public void OnClose()
    {
        // Attendance state is cleared up front and refilled only when the server answers with code
        // 0.
        DataManager.instance.UdAttentionInfo = new UdAttention();
        Global.showAttention = false;

        NetworkManager.CheckAttention(DataManager.instance.UdUserInfo.sNo, (req, res) =>
        {
            var data = res.GetData<NetworkManager.CheckAttentionResult>();
            if (data.Code.Equals("0"))
            {
                DataManager.instance.UdAttentionInfo = data.UdAttention;
                // The attendance popup opens only when isAttention is exactly "Y"; a missing value
                // counts as no.
                Global.showAttention = data.isAttention != null && data.isAttention.Equals("Y");
                if (Global.showAttention)
                {
                    EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupAttendanceCheck);
                }
            }
            else if (data.Code.Equals("1198"))
            {
                Debug.LogWarning("code:1198, 출석 정보가 존재하지 않음");
            }
            else if (data.Code.Equals("1199"))
            {
                Debug.LogWarning("code:1199, 다음날 출석 정보가 존재하지 않음");
            }
            else
            {
                NetworkManager.APIError(data.Code, string.Empty);
            }

            // Runs after every response, so the tip stays visible until the server replies.
            Hide();
        });
    }
}
