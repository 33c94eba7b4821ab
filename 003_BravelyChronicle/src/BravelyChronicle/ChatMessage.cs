/*
 * Defines the protobuf-net message contracts for a chat connection. SendMessage is the outgoing
 * envelope and ReturnMessage the incoming one; each has a long seq at tag 1 and a Method value
 * that names the operation. Their nested message members (Login, ChatAll, ChatChannel,
 * ChangeChatChannel, BroadcastChatChannel, InviteIntrusion) default to null, so only the payloads
 * that have been set reach the wire. Every class keeps an extension buffer through IExtensible, so
 * fields with tags it does not recognise are held on read and written out again when that same
 * object is serialized. Wire compatibility depends on tag numbers and enum values, not on the C#
 * member names.
 */
using ProtoBuf;
using System;
using System.ComponentModel;
namespace BravelyChronicle
{
    /// <summary>
    /// Outgoing envelope: seq, sNo and method are required and always written, while the four
    /// payload members at tags 5 to 8 are written only when non-null. The class does not tie the
    /// payload to method. For example, method = CHAT_ALL with chatAll left null serializes with no
    /// tag 6 at all, and a reader gets chatAll == null.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SendMessage")]
    public class SendMessage : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// Required, so it is written even when it holds 0. TwosComplement encodes it as a plain
        /// varint, so small positive values such as 5 take one byte, while any negative value such
        /// as -1 takes ten.
        /// </summary>
        private long _seq;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"seq", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long seq
        {
            get { return _seq; }
            set { _seq = value; }
        }

        /// <summary>
        /// Required string at tag 2. Because required members are always written, this field
        /// appears on the wire for every SendMessage that is serialized.
        /// </summary>
        private string _sNo;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"sNo", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string sNo
        {
            get { return _sNo; }
            set { _sNo = value; }
        }

        /// <summary>
        /// Written as the varint of the ProtoEnum value, so CHAT_CHANNEL goes out as 3. Because the
        /// field is required, a new SendMessage with method still at default(Method), which is
        /// LOGIN (0), still writes tag 3.
        /// </summary>
        private global::BravelyChronicle.Method _method;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"method", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::BravelyChronicle.Method method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// The initializer "" matches DefaultValue(""), so an empty id is left off the wire, and a
        /// reader that sees no tag 4 keeps "". The two must stay equal. If only one changed, a
        /// value equal to DefaultValue would be skipped on write and then read back as the
        /// initializer instead.
        /// </summary>
        private string _chatChannelId = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"chatChannelId", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
        public string chatChannelId
        {
            get { return _chatChannelId; }
            set { _chatChannelId = value; }
        }

        /// <summary>
        /// Null is the absent state, as DefaultValue((string)null) marks it. A non-null Login is
        /// written as a length-delimited sub-message at tag 5 that carries Login's own required
        /// fields.
        /// </summary>
        private global::BravelyChronicle.Login _login = null;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"login", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.Login login
        {
            get { return _login; }
            set { _login = value; }
        }

        /// <summary>
        /// Optional sub-message at tag 6. It is written only when set, in the same way as login.
        /// </summary>
        private global::BravelyChronicle.ChatAll _chatAll = null;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"chatAll", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.ChatAll chatAll
        {
            get { return _chatAll; }
            set { _chatAll = value; }
        }

        /// <summary>
        /// Optional sub-message at tag 7. It carries a ChatChannel with its required icon, nickname
        /// and content.
        /// </summary>
        private global::BravelyChronicle.ChatChannel _chatChannel = null;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"chatChannel", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.ChatChannel chatChannel
        {
            get { return _chatChannel; }
            set { _chatChannel = value; }
        }

        /// <summary>
        /// Optional sub-message at tag 8. It carries the pair of channel ids that a
        /// ChangeChatChannel holds.
        /// </summary>
        private global::BravelyChronicle.ChangeChatChannel _changeChatChannel = null;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"changeChatChannel", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.ChangeChatChannel changeChatChannel
        {
            get { return _changeChatChannel; }
            set { _changeChatChannel = value; }
        }
        /// <summary>
        /// Stays null until Extensible.GetExtensionObject creates it. That happens when a read
        /// meets a tag that none of the properties above declare, or when a caller asks with
        /// createIfMissing = true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;

        /// <summary>
        /// Explicit interface implementation, so it can only be called through an IExtensible
        /// reference. The field is passed by ref so the helper can store a newly created buffer
        /// into this instance. With createIfMissing = false and no buffer yet, it returns what the
        /// helper returns for a null field rather than allocating one.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Login payload with two required strings at tags 1 and 2. Both are always written whenever a
    /// Login is attached to SendMessage.login.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"Login")]
    public class Login : global::ProtoBuf.IExtensible
    {

        private string _authTicket;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"authTicket", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string authTicket
        {
            get { return _authTicket; }
            set { _authTicket = value; }
        }

        private string _deviceUuid;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"deviceUuid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string deviceUuid
        {
            get { return _deviceUuid; }
            set { _deviceUuid = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    }

    /// <summary>
    /// Single required content string at tag 1. The same type is reused for SendMessage.chatAll
    /// (tag 6) and ReturnMessage.chatAll (tag 11).
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ChatAll")]
    public class ChatAll : global::ProtoBuf.IExtensible
    {

        private string _content;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"content", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string content
        {
            get { return _content; }
            set { _content = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    }

    /// <summary>
    /// icon, nickname and content are required, and createDate is optional. The same type fills
    /// SendMessage.chatChannel and ReturnMessage.chatChannel.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ChatChannel")]
    public class ChatChannel : global::ProtoBuf.IExtensible
    {

        private string _icon;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"icon", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        private string _nickname;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"nickname", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        private string _content;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"content", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Initializer and DefaultValue are both 0, so a createDate of 0 is never written. A reader
        /// therefore cannot tell an explicit 0 apart from an absent field; both come back as 0.
        /// </summary>
        private long _createDate = 0L;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"createDate", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(long))]
        public long createDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    }

    /// <summary>
    /// Holds two required channel id strings at tags 1 and 2. Both are written even when empty.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ChangeChatChannel")]
    public class ChangeChatChannel : global::ProtoBuf.IExtensible
    {

        private string _currentChatChannelId;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"currentChatChannelId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string currentChatChannelId
        {
            get { return _currentChatChannelId; }
            set { _currentChatChannelId = value; }
        }

        private string _changeChatChannelId;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"changeChatChannelId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string changeChatChannelId
        {
            get { return _changeChatChannelId; }
            set { _changeChatChannelId = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Pairs an int idx with a required message string. No member of any other class in this file
    /// is typed as MessageFilter, so it is serialized on its own wherever it is used.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"MessageFilter")]
    public class MessageFilter : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// An int32 under TwosComplement is sign-extended to 64 bits in the varint. So idx = 7
        /// costs one byte but idx = -1 costs ten.
        /// </summary>
        private int _idx;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"idx", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int idx
        {
            get { return _idx; }
            set { _idx = value; }
        }

        private string _message;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// sNo, nickname and getPlace are required. The five members after them are optional, with
    /// defaults of 0 or "". A broadcast that sets only unitId = 120 writes tag 5 and leaves
    /// unitGrade, equipGrade, equipName and itemId off the wire.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"BroadcastChatChannel")]
    public class BroadcastChatChannel : global::ProtoBuf.IExtensible
    {

        private string _sNo;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"sNo", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string sNo
        {
            get { return _sNo; }
            set { _sNo = value; }
        }

        private string _nickname;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"nickname", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        private string _getPlace;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"getPlace", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string getPlace
        {
            get { return _getPlace; }
            set { _getPlace = value; }
        }

        /// <summary>
        /// The optional int members at tags 4, 5, 6 and 8 all follow this pattern: the initializer
        /// equals DefaultValue(default(int)). A value of 0 is skipped on write and restored as 0 on
        /// read.
        /// </summary>
        private int _unitGrade = 0;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"unitGrade", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(int))]
        public int unitGrade
        {
            get { return _unitGrade; }
            set { _unitGrade = value; }
        }

        private int _unitId = 0;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"unitId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(int))]
        public int unitId
        {
            get { return _unitId; }
            set { _unitId = value; }
        }

        private int _equipGrade = 0;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"equipGrade", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(int))]
        public int equipGrade
        {
            get { return _equipGrade; }
            set { _equipGrade = value; }
        }

        /// <summary>
        /// The empty-string default works like chatChannelId. equipName = "" is not written, and a
        /// reader with no tag 7 keeps "".
        /// </summary>
        private string _equipName = "";
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"equipName", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
        public string equipName
        {
            get { return _equipName; }
            set { _equipName = value; }
        }

        private int _itemId = 0;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"itemId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(int))]
        public int itemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// All six members are required, so every one is written. That includes int members left at 0,
    /// such as bossId = 0, and the three string members.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"InviteIntrusion")]
    public class InviteIntrusion : global::ProtoBuf.IExtensible
    {

        private string _sNo;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"sNo", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string sNo
        {
            get { return _sNo; }
            set { _sNo = value; }
        }

        /// <summary>
        /// TwosComplement int32 at tag 2. Like idx, a negative value expands to ten bytes on the
        /// wire.
        /// </summary>
        private int _inviteType;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"inviteType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int inviteType
        {
            get { return _inviteType; }
            set { _inviteType = value; }
        }

        private string _uuid;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"uuid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        private int _intrusionId;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"intrusionId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int intrusionId
        {
            get { return _intrusionId; }
            set { _intrusionId = value; }
        }

        private int _bossId;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"bossId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int bossId
        {
            get { return _bossId; }
            set { _bossId = value; }
        }

        private string _nickname;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"nickname", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Incoming envelope: only seq (tag 1) and result (tag 3) are required. Tags 2 and 4 to 14 are
    /// optional, each falling back to its initializer when absent. The payload members at tags 11
    /// to 14 are independent nullable fields, so several can be set on one instance.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ReturnMessage")]
    public class ReturnMessage : global::ProtoBuf.IExtensible
    {

        private long _seq;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"seq", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long seq
        {
            get { return _seq; }
            set { _seq = value; }
        }

        /// <summary>
        /// Optional long with default 0, so a reply without tag 2 reads back as currentDate = 0.
        /// </summary>
        private long _currentDate = 0L;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"currentDate", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(long))]
        public long currentDate
        {
            get { return _currentDate; }
            set { _currentDate = value; }
        }

        /// <summary>
        /// Required int at tag 3. It is always written, so result = 0 still appears on the wire.
        /// </summary>
        private int _result;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"result", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int result
        {
            get { return _result; }
            set { _result = value; }
        }

        private string _message = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"message", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Optional int at tag 5 with default 0. Status 0 and a missing status both read back as 0.
        /// </summary>
        private int _status = 0;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(int))]
        public int status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Optional long at tag 6. Like currentDate, 0 is not written, and a missing tag reads back
        /// as 0.
        /// </summary>
        private long _transactionId = 0L;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"transactionId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(default(long))]
        public long transactionId
        {
            get { return _transactionId; }
            set { _transactionId = value; }
        }

        /// <summary>
        /// The initializer LOGIN matches DefaultValue(Method.LOGIN), so a reply whose method is
        /// LOGIN omits tag 7, and the reader still gets LOGIN from the initializer. Any other
        /// value, such as KICK_OUT, is written as the varint 10.
        /// </summary>
        private global::BravelyChronicle.Method _method = Method.LOGIN;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"method", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(global::BravelyChronicle.Method.LOGIN)]
        public global::BravelyChronicle.Method method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// Optional string members at tags 8, 9 and 10 use "" for both initializer and
        /// DefaultValue. Empty strings are skipped, and they read back as "" when absent.
        /// </summary>
        private string _sNo = "";
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"sNo", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
        public string sNo
        {
            get { return _sNo; }
            set { _sNo = value; }
        }

        private string _nickname = "";
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"nickname", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        private string _chatChannelId = "";
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"chatChannelId", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
        public string chatChannelId
        {
            get { return _chatChannelId; }
            set { _chatChannelId = value; }
        }

        /// <summary>
        /// Optional sub-messages at tags 11 and 12 reuse the same ChatAll and ChatChannel types as
        /// SendMessage, under different tag numbers. A payload copied from a request into a reply
        /// keeps its inner layout but sits at a new outer tag.
        /// </summary>
        private global::BravelyChronicle.ChatAll _chatAll = null;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"chatAll", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.ChatAll chatAll
        {
            get { return _chatAll; }
            set { _chatAll = value; }
        }

        private global::BravelyChronicle.ChatChannel _chatChannel = null;
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"chatChannel", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.ChatChannel chatChannel
        {
            get { return _chatChannel; }
            set { _chatChannel = value; }
        }

        /// <summary>
        /// Optional sub-message at tag 13. It is written only when non-null, and it carries the
        /// three required BroadcastChatChannel strings.
        /// </summary>
        private global::BravelyChronicle.BroadcastChatChannel _broadcastChatChannel = null;
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"broadcastChatChannel", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.BroadcastChatChannel broadcastChatChannel
        {
            get { return _broadcastChatChannel; }
            set { _broadcastChatChannel = value; }
        }

        /// <summary>
        /// Optional sub-message at tag 14. When present, all six InviteIntrusion members go with
        /// it, because each one is required.
        /// </summary>
        private global::BravelyChronicle.InviteIntrusion _inviteIntrusion = null;
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"inviteIntrusion", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue((string)null)]
        public global::BravelyChronicle.InviteIntrusion inviteIntrusion
        {
            get { return _inviteIntrusion; }
            set { _inviteIntrusion = value; }
        }
        /// <summary>
        /// Same lazily created unknown-field buffer as in the other classes. It lets fields from
        /// tags that ReturnMessage does not declare survive a read followed by a write of the same
        /// instance.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Each member is sent as the varint of its ProtoEnum Value, which here equals its C# value.
    /// Changing a Value changes what other peers decode. Renaming a C# member alone leaves the
    /// bytes unchanged.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"Method")]
    public enum Method
    {
        /// <summary>
        /// LOGIN = 0 is default(Method). It is what a fresh SendMessage.method holds and what
        /// ReturnMessage.method falls back to when tag 7 is absent.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"LOGIN", Value = 0)]
        LOGIN = 0,
        [global::ProtoBuf.ProtoEnum(Name = @"PING", Value = 1)]
        PING = 1,
        [global::ProtoBuf.ProtoEnum(Name = @"CHAT_ALL", Value = 2)]
        CHAT_ALL = 2,
        [global::ProtoBuf.ProtoEnum(Name = @"CHAT_CHANNEL", Value = 3)]
        CHAT_CHANNEL = 3,
        [global::ProtoBuf.ProtoEnum(Name = @"CHANGE_CHAT_CHANNEL", Value = 4)]
        CHANGE_CHAT_CHANNEL = 4,
        [global::ProtoBuf.ProtoEnum(Name = @"JOIN_CHAT_CHANNEL", Value = 5)]
        JOIN_CHAT_CHANNEL = 5,
        [global::ProtoBuf.ProtoEnum(Name = @"LEAVE_CHAT_CHANNEL", Value = 6)]
        LEAVE_CHAT_CHANNEL = 6,
        [global::ProtoBuf.ProtoEnum(Name = @"UPDATE_MESSAGE_FILTER", Value = 7)]
        UPDATE_MESSAGE_FILTER = 7,
        [global::ProtoBuf.ProtoEnum(Name = @"UPDATE_NOTICE_MESSAGE", Value = 8)]
        UPDATE_NOTICE_MESSAGE = 8,
        [global::ProtoBuf.ProtoEnum(Name = @"BROADCAST_CHAT_CHANNEL", Value = 9)]
        BROADCAST_CHAT_CHANNEL = 9,
        [global::ProtoBuf.ProtoEnum(Name = @"KICK_OUT", Value = 10)]
        KICK_OUT = 10,
        [global::ProtoBuf.ProtoEnum(Name = @"REMOVE_USER", Value = 11)]
        REMOVE_USER = 11,
        [global::ProtoBuf.ProtoEnum(Name = @"INVITE_INTRUSION", Value = 12)]
        INVITE_INTRUSION = 12,
        /// <summary>
        /// CLOSE = 13 is the highest value declared. A varint from 0 to 13 fits in a single byte,
        /// so every member here costs one byte plus its tag.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"CLOSE", Value = 13)]
        CLOSE = 13
    }

}
