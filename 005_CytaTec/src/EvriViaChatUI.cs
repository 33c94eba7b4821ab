/*
 * Drives a chat window with two scrolling lists: channel chat messages and a live feed of
 * broadcast events. RefreshChannelLogs rebuilds both lists in full from EvriViaChatManager's logs.
 * AddChannelChatLog and AddChannelLiveLog then add one message at a time and drop the oldest entry
 * once a list passes 50. Each message is wrapped in a ChatData that carries its position, and each
 * queue holds the same objects as its grid, so a removal can hand back the exact instance that was
 * added. The two submit handlers read the active UIInput and send channel-change or chat requests
 * through the manager.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BravelyChronicle;

public class EvriViaChatUI : EvriViaUI {
    public UIToggle[] toggles;
    public UIReuseScrollView chatScrollView;
    public UIReuseGrid chatGrid;
    public UILabel channelIdLabel;
    public UIReuseScrollView liveScrollView;
    public UIReuseGrid liveGrid;

    /// <summary>
    /// Hold the same ChatData objects as chatGrid and liveGrid, oldest first, so the object
    /// dequeued for trimming is the one passed to RemoveItem.
    /// </summary>
    Queue<ChatData> _channelChatLog = new Queue<ChatData>();
    Queue<ChatData> _channelLiveLog = new Queue<ChatData>();

    /// <summary>
    /// Opens the window with the first toggle on and the others off, rebuilds both lists, and only
    /// then clears Global.NewChat.
    /// </summary>
    public override void Show() {
        base.Show();

        Vector3 localPosition = this.transform.localPosition;
        localPosition.z = -1550f;
        this.transform.localPosition = localPosition;

        for(int i = 0; i < toggles.Length; i++) {
            toggles[i].Set( i == 0 ? true : false, true );
        }

        RefreshChannelLogs();
        Global.NewChat = false;
    }

    public override void Back() {
        Hide();
    }

    public void RefreshChannelLogs() {
        _RefreshChannelChatLogs();
        _RefreshChannelLiveLogs();
    }

    /// <summary>
    /// Resets the grid through InitData and ClearItem and empties the queue. It then re-adds every
    /// entry of the manager's chat log in order with indices 0, 1, 2 and so on, so each
    /// ChatData.Index equals its position in _channelChatLog.
    /// </summary>
    void _RefreshChannelChatLogs() {
        channelIdLabel.text = string.Format( "CHANNEL:{0}", EvriViaChatManager.chatChannelId );

        chatGrid.m_ScrollViewPrefab.SetActive( false );
        chatGrid.InitData( null );
        chatGrid.ClearItem( false );

        _channelChatLog.Clear();
        var chatLog = EvriViaChatManager.GetChannelChatLog();
        var chatEnum = chatLog.GetEnumerator();

        int idx = 0;
        while( chatEnum.MoveNext() ) {
            ChatData chatData = new ChatData( chatEnum.Current, idx );
            _channelChatLog.Enqueue( chatData );
            chatGrid.AddItem( chatData, false );
            ++idx;
        }

        // ChatListItemを追加する
        chatGrid.UpdateAllCellData();

        // The bounds check below compares content height with the panel's clip height. Only
        // content at least as tall as the view is moved to value 1, the far end of the bar;
        // shorter content keeps the reset position.
        chatScrollView.ResetPosition();

        var isScroll = (chatScrollView.bounds.size.y >= chatScrollView.panel.finalClipRegion.w);
        if (isScroll) {
            chatScrollView.verticalScrollBar.value = 1;
        }
    }

    /// <summary>
    /// Repeats the chat-list rebuild for the live grid and the manager's live log. This list has no
    /// channel label.
    /// </summary>
    void _RefreshChannelLiveLogs() { 
        liveGrid.m_ScrollViewPrefab.SetActive( false );
        liveGrid.InitData( null );
        liveGrid.ClearItem( false );

        _channelLiveLog.Clear();
        var liveLog = EvriViaChatManager.GetChannelLiveLog();
        var liveEnum = liveLog.GetEnumerator();

        int idx = 0;
        while( liveEnum.MoveNext() ) {
            ChatData chatData = new ChatData( liveEnum.Current, idx );
            _channelLiveLog.Enqueue( chatData );
            liveGrid.AddItem( chatData, false );
            ++idx;
        }

        // ChatListItemを追加する
        liveGrid.UpdateAllCellData();

        liveScrollView.ResetPosition();

        var isScroll = (liveScrollView.bounds.size.y >= liveScrollView.panel.finalClipRegion.w);
        if (isScroll) {
            liveScrollView.verticalScrollBar.value = 1;
        }
    }

    public void AddChannelChatLog( ReturnMessage msg ) { 
        // The scroll state is read before the grid changes, so the end of the method can tell
        // whether the reader was already at the end or whether the list has only now become
        // scrollable.
        float beforeVerticalScrollBarValue = chatScrollView.verticalScrollBar.value;
        bool beforeIsScroll = (chatScrollView.bounds.size.y >= chatScrollView.panel.finalClipRegion.w);

        // Once the queue holds more than 50 entries, the oldest is dropped before the new one is
        // added, so a queue filled only here levels off at 51 (51 → 50 → 51). Every Index is
        // decremented first, with the head going to -1 just before it is dequeued, so the
        // remaining entries keep indices 0 to Count-1.
        if( _channelChatLog.Count > 50 ) {
            {
                var chatLogEnum = _channelChatLog.GetEnumerator();
                int idx = 0;
                while( chatLogEnum.MoveNext() ) {
                    chatLogEnum.Current.Index--;
                    idx++;
                }
            }
            ChatData removeData = _channelChatLog.Dequeue();
            chatGrid.RemoveItem( removeData, false );
        }

        // The count before enqueueing is the next free position at the tail, so the indices stay
        // contiguous.
        ChatData addData = new ChatData( msg, _channelChatLog.Count );
        _channelChatLog.Enqueue( addData );
        {
            chatGrid.AddItem( addData, false );
        }
        // ChatListItemを追加する
        chatGrid.UpdateAllCellData();

        var isScroll = (chatScrollView.bounds.size.y >= chatScrollView.panel.finalClipRegion.w);
        // Snaps to the end only when the bar was already at the end (above 0.99) and the content
        // still overflows, or when this message made the content overflow for the first time.
        // Otherwise the reader's position is kept; for example, a value of 0.5 stays put.
        if ((beforeVerticalScrollBarValue > 0.99 && isScroll) || (beforeIsScroll == false && isScroll)) {
            chatScrollView.verticalScrollBar.value = 1f;
        }
    }

    /// <summary>
    /// Applies AddChannelChatLog's steps to the live list and its queue, with the same 50-entry
    /// trim and scroll rule.
    /// </summary>
    public void AddChannelLiveLog( ReturnMessage msg ) {
        float beforeVerticalScrollBarValue = liveScrollView.verticalScrollBar.value;
        bool beforeIsScroll = (liveScrollView.bounds.size.y >= liveScrollView.panel.finalClipRegion.w);

        if( _channelLiveLog.Count > 50 ) {
            {
                var liveLogEnum = _channelLiveLog.GetEnumerator();
                int idx = 0;
                while( liveLogEnum.MoveNext() ) {
                    liveLogEnum.Current.Index--;
                    idx++;
                }
            }
            ChatData removeData = _channelLiveLog.Dequeue();
            liveGrid.RemoveItem( removeData, false );
        }

        ChatData addData = new ChatData( msg, _channelLiveLog.Count );
        _channelLiveLog.Enqueue( addData );
        {
            liveGrid.AddItem( addData, false );
        }
        // ChatListItemを追加する
        liveGrid.UpdateAllCellData();

        var isScroll = (liveScrollView.bounds.size.y >= liveScrollView.panel.finalClipRegion.w);
        if ((beforeVerticalScrollBarValue > 0.99 && isScroll) || (beforeIsScroll == false && isScroll)) {
            liveScrollView.verticalScrollBar.value = 1f;
        }
    }

    public void Close() {
        SoundManager.PlaySFX( "WindowClose" );
        Back();
    }

    /// <summary>
    /// Ignores empty input and the channel already in use. Otherwise it clears the field and sends
    /// a CHANGE_CHAT_CHANNEL request holding both the current and the requested id; chatChannelId
    /// itself is not changed here.
    /// </summary>
    public void OnSubmitChannelId() {
        var text = UIInput.current.value;
        if( string.IsNullOrEmpty( text ) || EvriViaChatManager.chatChannelId.Equals( text ) ) {
            return;
        }

        UIInput.current.value = string.Empty;

        var message = EvriViaChatManager.NewSendMessage( Method.CHANGE_CHAT_CHANNEL );
        message.changeChatChannel.currentChatChannelId = EvriViaChatManager.chatChannelId;
        message.changeChatChannel.changeChatChannelId = text;

        EvriViaChatManager.Send( message );
    }

    public void OnSubmitChatMessage() {
        var text = UIInput.current.value;
        if( string.IsNullOrEmpty( text ) ) {
            return;
        }

        // Line breaks become spaces so the message is sent as a single line.
        text = text.Replace( "\n", " " );
        text = text.Replace( "\r", " " );

        UIInput.current.value = string.Empty;

        var message = EvriViaChatManager.NewSendMessage( Method.CHAT_CHANNEL );
        message.chatChannel.content = text;
        // The nickname comes from the user info, and the icon from the unit the user has set as
        // delegate.
        message.chatChannel.nickname = DataManager.instance.UdUserInfo.nickname;
        message.chatChannel.icon = DataManager.instance.GetUdUnit( DataManager.instance.UdUserInfo.userDelegateUnit ).gdUnit.iconName.ToString();

        EvriViaChatManager.Send( message );
    }

    // ------------------- ChatListのセルデータ受け渡し用
    public class ChatData : IReuseCellData {
        public ReturnMessage msg;
        public int Index { get; set; }
        public ChatData( ReturnMessage newMsg, int idx ) {
            msg = newMsg;
            Index = idx;
        }
    }

}
