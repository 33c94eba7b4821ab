/*
 * Fills one line of the live feed: broadcast and intrusion-invite messages are turned into text by
 * GlobalFunc.GetLiveString, with the message supplied through UpdateData by the reusable grid.
 * Messages of any other method leave the label unchanged.
 */
using UnityEngine;

using System;
using BravelyChronicle;

public class EvriViaChatUILiveListItem : UIReuseScrollViewCell {
    public UILabel label;

    public EvriViaChatUI.ChatData chatData { get; private set; }

    public int __idx;

    public void Set( ReturnMessage recv ) {

        if( recv.method == Method.BROADCAST_CHAT_CHANNEL ) {

            BroadcastChatChannel liveChannel = recv.broadcastChatChannel;
            label.text = GlobalFunc.GetLiveString( liveChannel );

        } else if( recv.method == Method.INVITE_INTRUSION ) {

            InviteIntrusion intrusion = recv.inviteIntrusion;
            label.text = GlobalFunc.GetLiveString( intrusion );
        }
    }

    // callbacks
    public override void UpdateData( IReuseCellData CellData ) {
        chatData = (CellData as EvriViaChatUI.ChatData);
        __idx = chatData.Index;
        Set( chatData.msg );
    }
}
