/*
 * A chat window panel that sends text to the current chat channel, lets the user switch channels,
 * and shows messages in a scrolling text list. Each frame it enables the send button only while
 * the chat manager reports a connection. Sending a message and changing the channel each build a
 * request through the chat manager and handle the reply in a callback. A successful channel change
 * clears the list and reruns InitData to show the new channel.
 */
using UnityEngine;

public class ChattingUI : EvriViaUI
{
	public UILabel lblInput;
	public UIInput lblInputField;
	public UILabel lblOutput;
	public UITextList lblTextList;
	public UIButton btnSend;
	public UIInput lblChannelID;
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.A))
			Debug.Log( EvriViaChatManager.connected);
			
		// This is checked every frame, so the button follows connection changes without any event
		// wiring.
		if( EvriViaChatManager.connected == true)
			btnSend.isEnabled = true;
		else
			btnSend.isEnabled = false;
	}
	
	public override void InitData()
	{
		base.InitData();
		
		lblInput.text = string.Empty;
		lblInputField.value = string.Empty;
		lblChannelID.value = EvriViaChatManager.chatChannelId;
		
		lblTextList.Add("Welcome to chat window!");
		lblTextList.Add("CHANNEL ID : " + EvriViaChatManager.chatChannelId);
		lblTextList.Add("[FF8888][WARNING][-]This feature is EXPERIMENTAL.");
	}
	
	public override void Hide()
	{
	    base.Hide();
	}
	
	public override void Back()
	{
	    Hide();
	}
	
	public void OnSendButtonClick()
	{
		if(!string.IsNullOrEmpty(lblInputField.value) )
		{
			_SendChatMessage(lblInputField.value );
			lblInput.text = string.Empty;
			lblInputField.value = string.Empty;
		}
	}
	
	public void OnChangeChatChannelID()
	{
		BravelyChronicle.SendMessage request = EvriViaChatManager.NewSendMessage( BravelyChronicle.Method.CHANGE_CHAT_CHANNEL);
		
		request.changeChatChannel.currentChatChannelId = request.chatChannelId;
		request.changeChatChannel.changeChatChannelId = lblChannelID.value;
		
		EvriViaChatManager.Send( request, (s2, r)=>
		{
			// Only a non-null reply with result 0 counts as success; otherwise the list and the
			// channel field are left as they were.
			if( r != null && r.result == 0)
			{
				lblTextList.Clear();
				InitData();
			}
		});
	}
	
	void _SendChatMessage(string msg)
	{
		BravelyChronicle.SendMessage request = EvriViaChatManager.NewSendMessage( BravelyChronicle.Method.CHAT_CHANNEL);
		
		request.chatChannel.content = msg;
		request.chatChannel.icon = DataManager.instance.UdUserInfo.userDelegateUnit.ToString();
		request.chatChannel.nickname = DataManager.instance.UdUserInfo.nickname;
		request.chatChannel.createDate = (long)EvriViaUserPointManager.currentDate;
		
		
		EvriViaChatManager.Send( request, (s2, r)=>
		{
			// A line is added only when a reply arrives with a nonzero result; a null reply adds
			// nothing.
			if( r != null && r.result != 0)
			{
				lblTextList.Add("전송실패");
			}
		});
	}
	
	public void _ReceiveChatMessage(string msg)
	{
		if(!string.IsNullOrEmpty(msg) )
			lblTextList.Add( msg );
		
	}
	
	
}
