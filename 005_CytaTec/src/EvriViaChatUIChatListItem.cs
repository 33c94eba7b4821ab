/*
 * Fills one chat-list cell from a received message using one of three layouts: the user's own
 * message, another member's message, or a one-line notice for a member joining or leaving. The
 * reusable grid calls UpdateData with a ChatData, and Index reports that ChatData's position.
 */
using UnityEngine;

using System;
using BravelyChronicle;

public class EvriViaChatUIChatListItem : UIReuseScrollViewCell {
    public GameObject objChatMessage;
    public GameObject objChatMyMessage;
    public GameObject objMessage;

    public UI2DSprite myIconSprite;
    public UILabel myNicknameLabel;
    public UILabel myTextLabel;
    public UIWidget myBalloon;
    public UILabel myDateLabel;
    public UILabel myTimeLabel;

    public UI2DSprite iconSprite;
    public UILabel nicknameLabel;
    public UILabel textLabel;
    public UIWidget balloon;
    public UILabel dateLabel;
    public UILabel timeLabel;

    public UILabel msgLabel;

    public EvriViaChatUI.ChatData chatData { get; private set; }

    public int __idx;

    /// <summary>
    /// Reads through to the ChatData, so it has a value only after UpdateData has assigned one.
    /// </summary>
    public override int Index {
        get { return chatData.Index; }
    }

    public void Set( ReturnMessage recv ) {

        if( recv.method == Method.CHAT_CHANNEL ) {
            ChatChannel chatChannel = recv.chatChannel;
            // createDate is read as milliseconds since 1970-01-01 UTC and shown in local time; for
            // example, 86400000 becomes 1970-01-02 00:00 UTC before conversion.
            DateTime dt = (new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc )).AddMilliseconds( chatChannel.createDate ).ToLocalTime();

            // A message whose sender sNo equals the logged-in user's sNo uses the own-message
            // layout. Exactly one of the two message objects is active afterwards, and the notice
            // object is hidden below.
            if( recv.sNo.Equals( DataManager.instance.UdUserInfo.sNo )) {
                objChatMyMessage.SetActive( true );
                objChatMessage.SetActive( false );

                myIconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH( chatChannel.icon );
                myNicknameLabel.text = chatChannel.nickname;
                myTextLabel.text = EvriViaChatManager.FilterChatMessage( chatChannel.content );
                myDateLabel.text = dt.ToString( "yyyy.MM.dd" );
                myTimeLabel.text = dt.ToString( "HH:mm:ss" );

                // Anchors are refreshed after the text is set so the balloon and the date and time
                // labels follow the new text size.
                myBalloon.ResetAndUpdateAnchors();
                myDateLabel.ResetAndUpdateAnchors();
                myTimeLabel.ResetAndUpdateAnchors();

            } else {
                objChatMyMessage.SetActive( false );
                objChatMessage.SetActive( true );

                iconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH( chatChannel.icon );
                nicknameLabel.text = chatChannel.nickname;
                textLabel.text = EvriViaChatManager.FilterChatMessage( chatChannel.content );
                dateLabel.text = dt.ToString( "yyyy.MM.dd" );
                timeLabel.text = dt.ToString( "HH:mm:ss" );

                // Same anchor refresh as the own-message layout, for the other member's balloon
                // and labels.
                balloon.ResetAndUpdateAnchors();
                dateLabel.ResetAndUpdateAnchors();
                timeLabel.ResetAndUpdateAnchors();
            }

            objMessage.SetActive( false );

        } else if( recv.method == Method.LEAVE_CHAT_CHANNEL ) {
            // The localized string is a format that takes the member's nickname as its first
            // argument. Messages with any other method leave the cell's objects as they were.
            string msg = string.Format( LocalizationManager.GT_Etc( "chat_out_message" ), recv.nickname );

            objMessage.SetActive( true );
            objChatMessage.SetActive( false );
            objChatMyMessage.SetActive( false );
            msgLabel.text = msg;
        } else if( recv.method == Method.JOIN_CHAT_CHANNEL ) {
            string msg = string.Format( LocalizationManager.GT_Etc( "chat_enter_message" ), recv.nickname );

            objMessage.SetActive( true );
            objChatMessage.SetActive( false );
            objChatMyMessage.SetActive( false );
            msgLabel.text = msg;
        }
    }

    // callbacks
    public override void UpdateData( IReuseCellData CellData ) {
        // Expects a ChatData. Set runs on every reuse of the cell, so each label the chosen layout
        // uses is overwritten.
        chatData = (CellData as EvriViaChatUI.ChatData);
        __idx = chatData.Index;
        Set( chatData.msg );
    }
}
