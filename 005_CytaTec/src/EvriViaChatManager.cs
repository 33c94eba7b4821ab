/*
 * Keeps one hidden, scene-persistent chat connection and turns its protobuf traffic into game
 * state and UI updates. Send stamps each outgoing message with a sequence number under a lock,
 * records it with its optional handler, and passes length-prefixed bytes to the client. Update
 * reads at most one reply per frame and matches it by seq. It runs _ProcessReturnMessage and then
 * the handler, or raises onUnknownMessageReceived when nothing matches. Update also runs a ping
 * timeout; on a silent or broken link it calls _Cleanup and then _Reconnect, which retries Init
 * and LOGIN a bounded number of times. Fatal results and kick-outs stop all traffic and show a
 * quit popup.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using BravelyChronicle;

/// <summary>
/// Chat Manager
/// </summary>
public class EvriViaChatManager : MonoBehaviour
{
  //-------------------------------------
  // Public Members
  //-------------------------------------
  public const float PING_RESPONSE_SEC = 6.0f;
  /// <summary>
  /// Seconds of unscaled time between pings; PING_RESPONSE_SEC is how long a sent ping may stay
  /// unanswered before the link is torn down and rebuilt.
  /// </summary>
  public const float PING_SEC = 30.0f;

  /// <summary>
  /// Called with the original message and its reply; the reply is null when the write fails or when
  /// _Cleanup drops pending requests.
  /// </summary>
  public delegate void       SendHandler (SendMessage send, ReturnMessage msg);
  /// <summary>
  /// Raised from Update for any received message whose seq has no recorded send, such as
  /// server-pushed chat.
  /// </summary>
  public static event Action<ReturnMessage> onUnknownMessageReceived;

  /// <summary>
  /// Returns an instance of the manager
  /// </summary>
  /// <returns>Returns an instance of the manager</returns>
  public static EvriViaChatManager sharedInstance
  {
    // Created on first access as a hidden object that survives scene loads; Start removes any
    // other copy of the component, so only this one runs Update.
    get {
      if (_sharedInstance == null) {
        var obj = new GameObject("_chatmanager");
        obj.hideFlags = HideFlags.HideInHierarchy;
        DontDestroyOnLoad(obj);
        _sharedInstance = obj.AddComponent<EvriViaChatManager>();
      }
      return _sharedInstance;
    }
  }


	/// <summary>
	/// All three report false while there is no instance or no client, so they can be read before
	/// Init without a null check.
	/// </summary>
	public static bool isConnecting { get { return (_sharedInstance != null && _sharedInstance._client != null && _sharedInstance._client.isConnecting); } }
  public static bool connected { get { return (_sharedInstance != null && _sharedInstance._client != null && _sharedInstance._client.connected); } }
  public static bool broken { get { return (_sharedInstance != null && _sharedInstance._client != null && _sharedInstance._client.broken); } }

  /// <summary>
  /// Set only by a LOGIN reply and cleared by _Cleanup; Update sends pings only while it is true.
  /// </summary>
  public static bool login { get; private set; }
  /// <summary>
  /// Set from a JOIN_CHAT_CHANNEL reply and copied into every new message; a plain Cleanup keeps
  /// it, so a reconnect logs back into the same channel.
  /// </summary>
  public static string chatChannelId { get; private set; }

  /// <summary>
  /// Turned on by a successful LOGIN; after a drop, Update calls _Reconnect only when this is set.
  /// </summary>
  public static bool autoReconnect { get; set; }
  /// <summary>
  /// Polled by Update while there is no client; when it is set and no connect is in progress,
  /// Update clears it and starts a three-try reconnect.
  /// </summary>
  public static bool requestReconnection { get; set; }
  /// <summary>
  /// Once set, every reply is ignored and pings and broken-link recovery stop.
  /// </summary>
  public static bool kickOut { get; set; }
  public static string sNo { get; set; }
  public static string authTicket { get; set; }
  public static string deviceUuid { get; set; }

  //-------------------------------------
  // Public function
  //-------------------------------------

  /// <summary>
  /// 채팅 매니저 초기화
  /// </summary>
  public static void Init(Action<bool> handler)
  {
    // Accessing sharedInstance creates the singleton if needed; _Init keeps an existing client, so
    // a repeated Init only reconnects.
    sharedInstance._Init(handler);
  }

  void _Init(Action<bool> handler)
  {
    if (_client == null) {
      _client = new EvriViaChatClient();
    }

    Connect(handler);
  }

  /// <summary>
  /// 채팅 매니저 연결
  /// </summary>
  public static void Connect(Action<bool> handler)
  {
    // With no instance the handler is never called.
    if (_sharedInstance == null) {
      return;
    }
    if (_sharedInstance._client == null) {
      Debug.LogWarning("socket must be initialized first.");
      handler(false);
    }

    else
    if (_sharedInstance._client.connected == true) {
      handler(true);
    }

    else
    if (_sharedInstance._client.connected == false && _sharedInstance._client.isConnecting == false) {
      // While a connect is already in progress no branch matches, so this handler is not called
      // for that attempt.
      _sharedInstance._client.Connect(EvriViaConfiguration.chatDomain, EvriViaConfiguration.chatPort, EvriViaConfiguration.chatSsl, handler);
    }
  }

  /// <summary>
  /// 채팅 매니저 정리
  /// </summary>
  public static void Cleanup(bool cleanPrevChatLogs = false)
  {
    if (_sharedInstance != null) {
      _sharedInstance._Cleanup(cleanPrevChatLogs);
    }
  }

  void _Cleanup(bool cleanPrevChatLogs = false)
  {
    // Disconnect first so no more replies arrive, then fail every pending request by calling its
    // handler with a null reply.
    if (_client != null) {
      _client.Disconnect();
      _client = null;
    }

    foreach (long seq in _handlerDict.Keys) {
      var handler = _handlerDict[seq];
      handler(_sendMsgDict[seq], null);
    }
    _handlerDict.Clear();
    _sendMsgDict.Clear();

    login = false;
    // Only a full cleanup forgets the channel and logs; the default keeps them so a reconnect can
    // rejoin and the chat UI keeps its history.
    if (cleanPrevChatLogs) {
      _channelChatLog.Clear();
			_channelLiveLog.Clear();
      chatChannelId = null;
      requestReconnection = false;
    }
    // Sequence numbers restart at 1 for the next connection.
    _seqInternal = 0;

    Debug.Log("ChatManager.Cleanup()");
  }

  /// <summary>
  /// numReconnect counts the tries made so far and is captured by each callback, so each failure
  /// recurses with the incremented count. Example with (0, 3, true): tries 1, 2 and 3 each call
  /// Init and then LOGIN; a fourth call gets 4 &gt; 3, sets _appTerminateResult to -1 and shows the
  /// quit popup.
  /// </summary>
  static void _Reconnect(int numReconnect, int maxReconnect, bool displayMessage)
  {
    // The chain stops once the link is back, the player was kicked or the app is already
    // terminating.
    if (connected || kickOut || _appTerminateResult != 0) {
      return;
    }
    requestReconnection = false;

    ++numReconnect;
    // With displayMessage false (the duplicate-login path), giving up does not mark the app as
    // terminated.
    if (numReconnect > maxReconnect) {
      if (displayMessage) {
        _appTerminateResult = -1;
        _AppTerminatePopup();
      }

      // 로그인 신 종료 처리
			if (!Global.LoginCheck || Global.RisemaraCheck) {
				EvriViaLoginUI.WaitChatLoginEnd();
			}
    }

    else {
      if (displayMessage) {
        EvriViaUIManager.Inst.ShowFadePopup(String.Format(LocalizationManager.GT_Etc("chat_session_try"), numReconnect, maxReconnect));
      }

      Debug.Log(String.Format("채팅 서버 재접속 시도중! ({0}/{1})", numReconnect, maxReconnect));
      // Only a connect followed by a LOGIN reply with result 0 ends the chain; any other outcome
      // counts as a failed try.
      Init(delegate(bool s) {
        if (s) {
          SendMessage send = NewSendMessage(Method.LOGIN);
          send.chatChannelId = chatChannelId;
          Send(send, delegate(SendMessage sp, ReturnMessage rp) {
            if (rp != null && rp.result == 0) {
              EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("chat_session_try_success"));
              Debug.Log("채팅 서버 재접속 성공!");
            }
            else {
              _Reconnect(numReconnect, maxReconnect, displayMessage);
            }
          });
        }
        else {
          _Reconnect(numReconnect, maxReconnect, displayMessage);
        }
      });
    }
  }

  /// <summary>
  /// Fills in the current sNo, a new seq and the active channel, plus an empty body for the method;
  /// LOGIN also gets the stored authTicket and deviceUuid, and unlisted methods get no body.
  /// </summary>
  public static SendMessage NewSendMessage(Method method)
  {
    SendMessage send = new SendMessage();
    send.method = method;
    send.sNo = sNo;
    send.seq = ++_seqInternal;
    if (chatChannelId != null) {
      send.chatChannelId = chatChannelId;
    }

    switch (send.method) {
      case Method.LOGIN:
        send.login = new Login();
        send.login.authTicket = authTicket;
        send.login.deviceUuid = deviceUuid;
        break;

      case Method.CHAT_ALL:
        send.chatAll = new ChatAll();
        break;

      case Method.CHAT_CHANNEL:
        send.chatChannel = new ChatChannel();
        break;

      case Method.CHANGE_CHAT_CHANNEL:
        send.changeChatChannel = new ChangeChatChannel();
        break;
    }

    return send;
  }

  public static void Send(SendMessage msg, SendHandler handler = null)
  {
    // When not connected nothing is recorded and the handler is never called, so a caller waiting
    // on it gets no reply.
    if (!connected || msg == null) {
      return;
    }

    lock (_lock)
    {
      // Send assigns its own seq under the lock; that value keys both pending dictionaries and is
      // what Update matches against the reply's seq.
      msg.seq = ++_seqInternal;
      var bytes = _ProtoSerialize<SendMessage>(msg);
      int byteLength = 0;
      // _ProtoSerialize returns the stream's whole backing array, which can be longer than the
      // written data. Send treats the returned value as the prefix size and byteLength as the
      // payload size, and cuts the array to their sum. Example: a 300-byte payload has a 2-byte
      // prefix, so 302 bytes are sent even if the buffer holds 512.
      int varintLength = _ProtoGetBase128VarintLength(bytes, out byteLength);
      if (byteLength + varintLength != bytes.Length) {
        Array.Resize(ref bytes, byteLength + varintLength);
      }

      // The message is stored even without a handler, so Update can still pair the reply and pass
      // the send to _ProcessReturnMessage.
      _sendMsgDict[msg.seq] = msg;
      if (handler != null) {
        _handlerDict[msg.seq] = handler;
      }

      if (_sharedInstance != null) {
        _sharedInstance._client.Send(bytes, delegate(int errCode) {
          // A failed write reports through the same handler with a null reply, the same signal
          // _Cleanup gives. The stored entry is removed first, so the handler is called only once.
          if (errCode != 0 && handler != null) {
            bool pending;
            lock (_lock) {
              SendHandler stored;
              pending = _handlerDict.TryGetValue(msg.seq, out stored) && stored == handler;
              if (pending) {
                _handlerDict.Remove(msg.seq);
                _sendMsgDict.Remove(msg.seq);
              }
            }
            if (pending) { handler(msg, null); }
          }
        });
      }
      Debug.Log(String.Format("ChatManager<-{0} {1}", msg.method, msg.seq));
    }
  }

  /// <summary>
  /// Writes a base-128 varint length prefix before the protobuf body; the returned array may have
  /// unused trailing capacity, which Send trims.
  /// </summary>
  static byte[] _ProtoSerialize<T>(T obj) where T : IExtensible
  {
    MemoryStream memoryStream = new MemoryStream();
    _serializer.SerializeWithLengthPrefix(memoryStream, obj, typeof(T), PrefixStyle.Base128, 0);

    var bytes = memoryStream.GetBuffer();
    return bytes;
  }

  /// <summary>
  /// Reads one message with the same base-128 prefix style that _ProtoSerialize writes.
  /// </summary>
  static T _ProtoDeserialize<T>(byte[] bytes) where T : IExtensible
  {
    MemoryStream memoryStream = new MemoryStream(bytes);
    var obj = (T)_serializer.DeserializeWithLengthPrefix(memoryStream, null, typeof(T), PrefixStyle.Base128, 0);
    return obj;
  }

  static int _ProtoGetBase128VarintLength(byte[] buffer, out int byteLength)
  {
    return EvriViaChatClient.GetBase128VariantLength(buffer, out byteLength);
  }

  /// <summary>
  /// Runs before the per-request handler; after a kick-out, replies are dropped entirely.
  /// </summary>
  static void _ProcessReturnMessage(SendMessage send, ReturnMessage msg)
  {
    if (kickOut) {
      return;
    }

    // These results are fatal: the connection is cleaned up and a quit popup is shown, and because
    // _appTerminateResult is now non-zero, Update and _Reconnect do nothing more.
    if (msg.result == (int)ErrorCode.CH_INVALID_EXECUTION_ENVIRONMENT ||
        msg.result == (int)ErrorCode.CH_SESSION_ERROR ||
        msg.result == (int)ErrorCode.CH_DUPLICATE_LOGIN) {
        _appTerminateResult = msg.result;
      Cleanup();
      _AppTerminatePopup();
      EvriViaUIManager.Inst.dismissPopup = true;
      return;
    }

    switch (msg.method)
    {
      case Method.LOGIN:
        login = (msg.result == 0);
        if (login == true) {
          Debug.Log("채팅 서버 로그인 성공");
          // A successful login enables automatic reconnection and restarts the ping timers from
          // zero.
          autoReconnect = true;
          _pingSeq = 0;
          _pingWaitTime = 0.0f;
          _pingResponseWaitTime = 0.0f;

          // 로그인 신 종료 처리
					if (!Global.LoginCheck || Global.RisemaraCheck) {
						EvriViaLoginUI.WaitChatLoginEnd();
					}
        } else {
          Debug.Log("채팅 서버 로그인 실패");
          if ((ErrorCode)msg.result == ErrorCode.CH_DUPLICATE_LOGIN) {
            Cleanup();
            _Reconnect(0, 1, false);
          } else if (!Global.LoginCheck) {
			    	// 로그인 신 종료 처리
						EvriViaLoginUI.WaitChatLoginEnd();
					}
        }
        break;

      case Method.JOIN_CHAT_CHANNEL:
        // Only the player's own join moves the channel; a different channel id clears both logs
        // before the UI reloads them.
        if (msg.result == 0 && msg.sNo.Equals(DataManager.instance.UdUserInfo.sNo)) {
          if (chatChannelId != msg.chatChannelId) {
            chatChannelId = msg.chatChannelId;
            _channelChatLog.Clear();
            _channelLiveLog.Clear();
          }

          var ui = EvriViaUIManager.Inst.GetUI<EvriViaChatUI>(EvriViaUIManager.Kind.Chat);
          if (ui != null) { ui.RefreshChannelLogs(); }
        }
        break;

      case Method.LEAVE_CHAT_CHANNEL:
        break;

      case Method.CHANGE_CHAT_CHANNEL:

        // 이동 실패
        if (msg.result == (int)ErrorCode.CH_CHAT_CHANNEL_FULL) {
          // The popup names the requested channel from the original send, or an empty string when
          // no send was matched.
          string channelId = string.Empty;
          if (send != null) { channelId = send.changeChatChannel.changeChatChannelId; }
          EvriViaUIManager.Inst.ShowPopup(String.Format(LocalizationManager.GT_Etc("chat_chanel_no_empty"), channelId));
        }

        // 채팅 채널에 없음
        else
        if (msg.result == (int)ErrorCode.CH_CHAT_CHANNEL_NOT_FOUND) {
          EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("chat_no_channel"));
        }

        break;

      case Method.CHAT_CHANNEL:
        // 채팅 메시지
        if (msg.result == 0 && chatChannelId == msg.chatChannelId) {

          // Messages for other channels are dropped; the log keeps the newest 50, so the 51st
          // message pushes out the oldest.
          _channelChatLog.Enqueue(msg);
          if (_channelChatLog.Count > 50) {
            _channelChatLog.Dequeue();
          }

          var ui = EvriViaUIManager.Inst.GetUI<EvriViaChatUI>(EvriViaUIManager.Kind.Chat);
          if (ui != null) { ui.AddChannelChatLog(msg); }
          var debugUi = FindObjectOfType<ChattingUI>();
          if (debugUi != null) { debugUi._ReceiveChatMessage(msg.chatChannel.nickname + " : " + msg.chatChannel.content); }

      		// new chat 알림
					if (ui == null || !ui.isShowing) {
            // Marks unseen chat when the chat UI is absent or hidden.
            Global.NewChat = true;
          }

        }
        break;

      case Method.BROADCAST_CHAT_CHANNEL:
        // 라이브 채팅 메시지
        if (msg.result == 0 && chatChannelId == msg.chatChannelId) {

          // Capped at 50 like the chat log; _OnInviteIntrusion also adds to this log.
          _channelLiveLog.Enqueue(msg);
          if (_channelLiveLog.Count > 50) {
            _channelLiveLog.Dequeue();
          }

          var ui = EvriViaUIManager.Inst.GetUI<EvriViaChatUI>(EvriViaUIManager.Kind.Chat);
          if (ui != null) { ui.AddChannelLiveLog(msg); }

          var townui = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
          if (townui != null && townui.isShowing) { townui.ShowNotice(GlobalFunc.GetLiveString(msg.broadcastChatChannel), 7.5f); }
        }
        break;

      case Method.UPDATE_MESSAGE_FILTER:
        if (msg.result == 0) {
          // The reply only signals new filter data; the data itself is fetched through the
          // game-data API.
          _UpdateGdMessageFilter();
        }
        break;

      case Method.UPDATE_NOTICE_MESSAGE:
        if (msg.result == 0) {
          _UpdateGdMessage();
        }
        break;

      case Method.KICK_OUT:
        // Set before the popup so that later replies, pings and reconnects all stop.
        kickOut = true;
        _KickOutPopup();
        EvriViaUIManager.Inst.dismissPopup = true;
        break;

      case Method.INVITE_INTRUSION:
        if (msg.result == 0) {
          _OnInviteIntrusion(msg);
        }
        break;

      case Method.PING:
        // Clears the wait only when the reply's seq equals the stored ping seq; Update also clears
        // it when any message is received.
        if (_pingSeq == msg.seq) {
          _pingSeq = 0;
          _pingResponseWaitTime = 0.0f;
        }
        break;

      default:
        break;
    }
  }

  /// <summary>
  /// An invite is taken only while DataManager holds none; later invites are ignored while one is
  /// stored.
  /// </summary>
  static void _OnInviteIntrusion(ReturnMessage recv)
  {
    if (DataManager.instance.inviteIntrusionInfo == null) {
      DataManager.instance.inviteIntrusionInfo = recv.inviteIntrusion;
      var dungeonBtnUI = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
      if (dungeonBtnUI != null && dungeonBtnUI.intrusion != null) {
        dungeonBtnUI.intrusion.Set();
      }

      _channelLiveLog.Enqueue(recv);
      if (_channelLiveLog.Count > 50) {
        _channelLiveLog.Dequeue();
      }

      var ui = EvriViaUIManager.Inst.GetUI<EvriViaChatUI>(EvriViaUIManager.Kind.Chat);
      if (ui != null) { ui.AddChannelLiveLog(recv); }

      var townui = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
      if (townui != null && townui.isShowing) { townui.ShowNotice(GlobalFunc.GetLiveString(recv.inviteIntrusion), 7.5f); }
    }
  }

  /// <summary>
  /// Two steps: list game data revisions, then load only the GdMessageFilter entry from that list.
  /// Each step shows a loading indicator and hides it in its callback, and a code other than "0"
  /// goes to NetworkManager.APIError.
  /// </summary>
  static void _UpdateGdMessageFilter()
  {
    EvriViaUIManager.Inst.ShowLoadingIndicator();
    NetworkManager.ListGameData("RevGameData", delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
      EvriViaUIManager.Inst.HideLoadingIndicator();
      var listResp = res.GetData<NetworkManager.ListGameDataResult<NetworkManager.RevGameDataInfo>>();
      if (listResp.Code.Equals("0")) {
        var reqKeySet = new HashSet<string>();
        reqKeySet.Add("GdMessageFilter");

        EvriViaUIManager.Inst.ShowLoadingIndicator();
        GameDataLoader.HandlerInfo handler;
        handler = new GameDataLoader.HandlerInfo();
        handler.complete = delegate(bool s, string c, Exception e) {
          EvriViaUIManager.Inst.HideLoadingIndicator();
          Debug.Log(String.Format("GdMessageFilter update : {0}", s ? "Success" : "Failed"));
        };
        GameDataLoader.GameDataRequest(listResp.list, reqKeySet, handler);
      }
      else {
        NetworkManager.APIError(listResp.Code);
      }
    });
  }

  /// <summary>
  /// Same two-step reload as _UpdateGdMessageFilter, for the GdMessage entry.
  /// </summary>
  static void _UpdateGdMessage()
  {
    EvriViaUIManager.Inst.ShowLoadingIndicator();
    NetworkManager.ListGameData("RevGameData", delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
      EvriViaUIManager.Inst.HideLoadingIndicator();
      var listResp = res.GetData<NetworkManager.ListGameDataResult<NetworkManager.RevGameDataInfo>>();
      if (listResp.Code.Equals("0")) {
        var reqKeySet = new HashSet<string>();
        reqKeySet.Add("GdMessage");

        EvriViaUIManager.Inst.ShowLoadingIndicator();
        GameDataLoader.HandlerInfo handler;
        handler = new GameDataLoader.HandlerInfo();
        handler.complete = delegate(bool s, string c, Exception e) {
          EvriViaUIManager.Inst.HideLoadingIndicator();
          Debug.Log(String.Format("GdMessage update : {0}", s ? "Success" : "Failed"));
        };
        GameDataLoader.GameDataRequest(listResp.list, reqKeySet, handler);
      }
      else {
        NetworkManager.APIError(listResp.Code);
      }
    });
  }

  /// <summary>
  /// Returns the queue itself, so callers see later additions and clears.
  /// </summary>
  public static Queue<ReturnMessage> GetChannelChatLog()
  {
    return _channelChatLog;
  }

  public static Queue<ReturnMessage> GetChannelLiveLog()
  {
    return _channelLiveLog;
  }

  /// <summary>
  /// Both methods delegate to the loaded filter data, which _UpdateGdMessageFilter can replace
  /// while the game runs.
  /// </summary>
  public static bool IsChatMessageValid(string msg, out string filterStr)
  {
    return DataManager.instance.GdMessageFilterInfo.IsValid(msg, out filterStr);
  }

  public static string FilterChatMessage(string msg)
  {
    return DataManager.instance.GdMessageFilterInfo.Filter(msg);
  }

  //-------------------------------------
  // Private function
  //-------------------------------------

  // 핑 송신 로직
  static void _Ping()
  {
    // ping 대기
    if (_pingWaitTime != float.MaxValue) {
      // float.MaxValue, set on resume, freezes the counter; because it is already past PING_SEC,
      // the next call sends a ping at once and restarts the count from 0.
      _pingWaitTime += Time.unscaledDeltaTime;
    }
    if (_pingWaitTime >= PING_SEC) {
      var send = NewSendMessage(Method.PING);
      // While this seq is non-zero, Update counts response time until a reply clears it.
      _pingSeq = send.seq;
      _pingWaitTime = 0.0f;

      Send(send);
    }
  }

  /// <summary>
  /// The message depends on _appTerminateResult; -1 from exhausted reconnects and
  /// CH_DUPLICATE_LOGIN both get the broken-session text. Both buttons quit the app.
  /// </summary>
  static void _AppTerminatePopup()
  {
    EvriViaUIPopup.Info p = EvriViaUIPopup.Info.OneButtonDefault;
    if (_appTerminateResult == (int)ErrorCode.CH_SESSION_ERROR) {
      p.message = LocalizationManager.GT_Etc("error_code_1010");
    }
    else
    if (_appTerminateResult == (int)ErrorCode.CH_INVALID_EXECUTION_ENVIRONMENT) {
      p.message = LocalizationManager.GT_Etc("error_code_1244");
    }
    else {
      p.message = LocalizationManager.GT_Etc("chat_session_broken");
    }
    p.okTitle = LocalizationManager.GT_Etc("quit");
    p.okHandler = p.cancelHandler = delegate(EvriViaUIPopup.Result res) {
      Application.Quit();
    };
    EvriViaUIManager.Inst.DismissAllPopups();
    EvriViaUIManager.Inst.ShowPopup(p);
  }

  /// <summary>
  /// All other popups are dismissed first; OnLevelWasLoaded shows this popup again after a scene
  /// change.
  /// </summary>
  static void _KickOutPopup()
  {
    EvriViaUIPopup.Info p = EvriViaUIPopup.Info.OneButtonDefault;
    p.message = LocalizationManager.GT_Etc("chat_session_closed");
    p.okTitle = LocalizationManager.GT_Etc("quit");
    p.okHandler = p.cancelHandler = delegate(EvriViaUIPopup.Result res) {
      Application.Quit();
    };
    EvriViaUIManager.Inst.DismissAllPopups();
    EvriViaUIManager.Inst.ShowPopup(p);
  }

  //-------------------------------------
  // Private static member
  //-------------------------------------
  static EvriViaChatManager _sharedInstance = null;

  /// <summary>
  /// Null before Init and after _Cleanup, which Update treats as the disconnected state.
  /// </summary>
  EvriViaChatClient _client = null;

  /// <summary>
  /// Guards seq assignment and the pending dictionaries, which Send's write callback also touches.
  /// </summary>
  static object _lock = new object();
  static long _seqInternal = 0;
  /// <summary>
  /// Pending requests keyed by seq; an entry is removed on a matching reply, a failed write or
  /// _Cleanup.
  /// </summary>
  static Dictionary<long, SendMessage> _sendMsgDict = new Dictionary<long, SendMessage>();
  static Dictionary<long, SendHandler> _handlerDict = new Dictionary<long, SendHandler>();

  static Queue<ReturnMessage> _channelChatLog = new Queue<ReturnMessage>();
  static Queue<ReturnMessage> _channelLiveLog = new Queue<ReturnMessage>();

  static ChatMessageSerializer _serializer = new ChatMessageSerializer();

  /// <summary>
  /// _pingSeq is 0 when no ping is outstanding; _pingWaitTime may be float.MaxValue after a resume.
  /// </summary>
  static long _pingSeq = 0;
  static float _pingWaitTime = 0.0f;
  static float _pingResponseWaitTime = 0.0f;

  /// <summary>
  /// 0 means running; any other value (a fatal result code, or -1 after failed reconnects) stops
  /// Update's work and blocks _Reconnect.
  /// </summary>
  static int _appTerminateResult = 0;

  //-------------------------------------
  // Event cycle
  //-------------------------------------
  void Start()
  {
    // A second copy of the component, added by anything other than sharedInstance, removes itself.
    if (_sharedInstance != this) {
      Destroy(this);
    }
  }

  void Update()
  {
    // Without a client, only a requested reconnect is handled.
    if (_client == null) {
      if (requestReconnection && !isConnecting) {
        requestReconnection = false;
        _Reconnect(0, 3, true);
      }

      return;
    }

    if (_appTerminateResult != 0) {
      return;
    }

    if (_client.connected == true)
    {
      SendMessage send = null;
      ReturnMessage recv = null;
      SendHandler handler = null;
      byte[] bytes = null;

      // receive
      if (_client.Receive(out bytes) == true)
      {
        lock (_lock)
        {
          try {
            recv = _ProtoDeserialize<ReturnMessage>(bytes);
            // The send and handler are removed under the lock, so the failed-write callback in
            // Send cannot call the same handler again.
            if (_sendMsgDict.ContainsKey(recv.seq) == true) {
              send = _sendMsgDict[recv.seq];
              _sendMsgDict.Remove(recv.seq);
            }

            if (_handlerDict.ContainsKey(recv.seq) == true) {
              handler = _handlerDict[recv.seq];
              _handlerDict.Remove(recv.seq);
            }

            Debug.Log(String.Format("ChatManager->{0} {1} {2}", recv.method, recv.result, recv.status));
            _ProcessReturnMessage(send, recv);

            // ping 응답 시간 초기화
            if (_pingWaitTime != float.MaxValue) {
              _pingWaitTime = 0.0f;
              _pingResponseWaitTime = 0.0f;
              _pingSeq = 0;
            }
          } catch (Exception e) {
            Debug.LogException(e);
          }
        }
      }

      // Handlers run outside the lock and after _ProcessReturnMessage, so they see the updated
      // login and channel state.
      if (send != null) {
        if (handler != null) {
          handler(send, recv);
        }
      } else if (recv != null) {
        Debug.Log(String.Format("ChatManager->?{0}", recv.method));
        if (onUnknownMessageReceived != null) {
          onUnknownMessageReceived(recv);
        }
      }

      if (login == true && kickOut == false)
      {
        _Ping();
        if (_pingSeq != 0) {
          // Each frame adds at most Time.maximumDeltaTime, so a single long frame counts for no
          // more than that.
          _pingResponseWaitTime += Mathf.Min(Time.maximumDeltaTime, Time.unscaledDeltaTime);
          if (_pingResponseWaitTime >= PING_RESPONSE_SEC) {
            // Recovery is skipped while the login manager is mid-login or has no sNo; the timeout
            // stays past its limit and fires again on a later frame.
            if (!EvriViaLoginManager.isLoggingIn && !String.IsNullOrEmpty(EvriViaLoginManager.sNo)) {
              _Cleanup();
              if (autoReconnect) {
                _Reconnect(0, 3, true);
              }
            }
          }
        }
      }
    } else if (!_client.isConnecting && _client.broken && kickOut == false && !EvriViaLoginManager.isLoggingIn && !String.IsNullOrEmpty(EvriViaLoginManager.sNo)) {
      // A broken link that is no longer connecting gets the same cleanup and reconnect, under the
      // same login conditions.
      _Cleanup();
      if (autoReconnect) {
        _Reconnect(0, 3, true);
      }
    }
  }

  void OnDestroy()
  {
    if (_sharedInstance == this) {
      if (connected && login)
      {
        // CLOSE must be sent before _Cleanup, because Send does nothing once the client is
        // disconnected.
        var send = NewSendMessage(Method.CLOSE);
        Send(send);
      }
      _Cleanup();
      _sharedInstance = null;
    }
  }

  void OnApplicationPause(bool flag)
  {
    if (flag == false) {
      if (login) {
      //핑을 다시 처음부터 시작하도록 한다.
        if (Global.useDebugLog) {
          Debug.Log("ChatManager.OnApplicationPause(): ");
        }
        // float.MaxValue makes the next _Ping send at once, so ping timing restarts after the
        // pause.
        _pingWaitTime = float.MaxValue;
        _pingResponseWaitTime = 0.0f;
        _pingSeq = 0;
      }
    }
  }

  void OnLevelWasLoaded(int level)
  {
    if (kickOut) {
      // After a scene load the quit popup is shown again; dismissPopup is cleared around the call
      // and set back to true afterwards, as the kick-out and fatal paths leave it.
      EvriViaUIManager.Inst.dismissPopup = false;
      _KickOutPopup();
      EvriViaUIManager.Inst.dismissPopup = true;
    }
    else
    if (_appTerminateResult != 0) {
      EvriViaUIManager.Inst.dismissPopup = false;
      _AppTerminatePopup();
      EvriViaUIManager.Inst.dismissPopup = true;
    }
  }
}
