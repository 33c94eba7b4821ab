/*
 * Converts ten chat-protocol types to and from the protobuf wire format through protobuf-net, by
 * subclassing TypeModel with explicit per-type routines. The base TypeModel asks GetKeyImpl for a
 * type's key, which is the type's index in knownTypes. It then passes that key to Serialize or
 * Deserialize, whose switches route to the matching Write or Read overload. The envelope types
 * ReturnMessage and SendMessage nest ChatAll, ChatChannel, BroadcastChatChannel, InviteIntrusion,
 * Login and ChangeChatChannel as length-delimited sub-messages, calling those types' Write and
 * Read between StartSubItem and EndSubItem. Most Writes omit null or zero fields, every Read
 * merges into an existing instance or creates one, and unrecognised fields are carried through
 * extension data.
 */
using System;
using System.Collections;
using BravelyChronicle;
using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// Each serializable type maps to one fixed integer key. The base class calls GetKeyImpl first,
/// then Serialize or Deserialize with that key, so all three must stay in step with knownTypes.
/// Write overloads emit a message's fields without its own length prefix. Read overloads consume
/// fields until the reader reports the end of the current message or sub-item.
/// </summary>
public sealed class ChatMessageSerializer : TypeModel
{
    /// <summary>
    /// The position of each type here is its key: BroadcastChatChannel is 0 and SendMessage is 9.
    /// Serialize and Deserialize switch on these same positions. Inserting, removing or reordering
    /// an entry would therefore route values to the wrong Write or Read cast unless both switches
    /// are renumbered too. A type not in the array gets key -1 from GetKeyImpl.
    /// </summary>
    private static readonly Type[] knownTypes = new Type[]
    {
        typeof(BroadcastChatChannel),
        typeof(ChangeChatChannel),
        typeof(ChatAll),
        typeof(ChatChannel),
        typeof(InviteIntrusion),
        typeof(Login),
        typeof(MessageFilter),
        typeof(Method),
        typeof(ReturnMessage),
        typeof(SendMessage)
    };

    /// <summary>
    /// Writes the fields of a BroadcastChatChannel in field-number order 1 to 8, then any retained
    /// unknown fields. Strings are length-delimited, and the grades and ids are varints. A field
    /// left at null or zero is not written at all, so the reader sees it as absent and keeps
    /// whatever value its target already has.
    /// </summary>
    private static void Write(BroadcastChatChannel value, ProtoWriter writer)
    {
        // Only the exact type is accepted; a derived instance is rejected, since this model writes
        // only the fields it knows for BroadcastChatChannel itself.
        if (value.GetType() != typeof(BroadcastChatChannel))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(BroadcastChatChannel), value.GetType());
        }
        // Each protobuf field starts with a tag of (fieldNumber << 3) | wireType. Field 1 with
        // WireType.String gives 0x0A, followed by the UTF-8 length and bytes. A null sNo writes
        // nothing, while an empty one is written with length 0.
        string field = (string)value.sNo;
        if (field != null)
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(field, writer);
        }
        string field2 = (string)value.nickname;
        if (field2 != null)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(field2, writer);
        }
        string field3 = (string)value.getPlace;
        if (field3 != null)
        {
        ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
        ProtoWriter.WriteString(field3, writer);
        }
        // Zero is the default for int fields, so it is skipped. A non-zero value is written as a
        // varint: for example, unitGrade 3 becomes tag 0x20 then byte 0x03. A negative value is
        // sign-extended by WriteInt32 and takes ten bytes on the wire.
        int field4 = (int)value.unitGrade;
        if (field4 != 0)
        {
        ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field4, writer);
        }
        // unitId (field 5, tag 0x28) and equipGrade (field 6, tag 0x30) follow the same
        // skip-at-zero rule.
        int field5 = (int)value.unitId;
        if (field5 != 0)
        {
        ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field5, writer);
        }
        int field6 = (int)value.equipGrade;
        if (field6 != 0)
        {
        ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field6, writer);
        }
        // Unlike the other strings in this method, equipName is skipped when it is empty as well
        // as when it is null. An empty name and a missing one therefore produce identical bytes.
        string field7 = (string)value.equipName;
        if (field7 != null)
        {
            if (field7 != "")
            {
            ProtoWriter.WriteFieldHeader(7, WireType.String, writer);
            ProtoWriter.WriteString(field7, writer);
            }
        }
        int field8 = (int)value.itemId;
        if (field8 != 0)
        {
        ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field8, writer);
        }
        // Writes any unrecognised fields kept on the object from an earlier Read, placed after the
        // known fields. Data this model does not understand therefore survives a read followed by
        // a re-write.
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Reads a BroadcastChatChannel from the current message or sub-item. It merges into value when
    /// one is passed, and otherwise creates a new instance the first time a field arrives. Fields
    /// absent from the stream leave the existing values untouched. A field that appears twice ends
    /// with its last value.
    /// </summary>
    private static BroadcastChatChannel Read(BroadcastChatChannel value, ProtoReader reader)
    {
        int fieldNumber;
        // ReadFieldHeader returns the next field number, or zero at the end of the message or of
        // the enclosing sub-item, which ends the loop. The header's wire type is kept by the
        // reader for the Read call that follows.
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            // The nested checks act as a switch on field numbers 1 to 8, and the innermost branch
            // handles any other number. Every branch first ensures value exists so that each
            // assignment has a target.
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (fieldNumber != 5)
                            {
                                if (fieldNumber != 6)
                                {
                                    if (fieldNumber != 7)
                                    {
                                        if (fieldNumber != 8)
                                        {
                                        // An unrecognised field number is not discarded. Its bytes
                                        // are stored in the object's extension data, which Write
                                        // later emits again through
                                        // ProtoWriter.AppendExtensionData.
                                        if (value == null)
                                        {
                                            BroadcastChatChannel obj = new BroadcastChatChannel();
                                            // NoteObject registers the fresh instance with the
                                            // reader as soon as it is created, before any of its
                                            // fields are filled.
                                            ProtoReader.NoteObject(obj, reader);
                                            value = obj;
                                        }
                                        reader.AppendExtensionData((IExtensible)value);
                                        }
                                        else
                                        {
                                            if (value == null)
                                            {
                                                BroadcastChatChannel obj2 = new BroadcastChatChannel();
                                                ProtoReader.NoteObject(obj2, reader);
                                                value = obj2;
                                            }
                                            // itemId is assigned directly, so a zero on the wire
                                            // sets zero rather than being ignored, and a repeated
                                            // field 8 overwrites the earlier value.
                                            int num = reader.ReadInt32();
                                            value.itemId = num;
                                        }
                                    }
                                    else
                                    {
                                        if (value == null)
                                        {
                                            BroadcastChatChannel obj3 = new BroadcastChatChannel();
                                            ProtoReader.NoteObject(obj3, reader);
                                            value = obj3;
                                        }
                                        // Only a non-null string replaces the current equipName;
                                        // otherwise the previous value is kept.
                                        string text = reader.ReadString();
                                        if (text != null)
                                        {
                                        value.equipName = text;
                                        }
                                    }
                                }
                                else
                                {
                                    if (value == null)
                                    {
                                        BroadcastChatChannel obj4 = new BroadcastChatChannel();
                                        ProtoReader.NoteObject(obj4, reader);
                                        value = obj4;
                                    }
                                    int num2 = reader.ReadInt32();
                                    value.equipGrade = num2;
                                }
                            }
                            else
                            {
                                if (value == null)
                                {
                                    BroadcastChatChannel obj5 = new BroadcastChatChannel();
                                    ProtoReader.NoteObject(obj5, reader);
                                    value = obj5;
                                }
                                int num3 = reader.ReadInt32();
                                value.unitId = num3;
                            }
                        }
                        else
                        {
                            if (value == null)
                            {
                                BroadcastChatChannel obj6 = new BroadcastChatChannel();
                                ProtoReader.NoteObject(obj6, reader);
                                value = obj6;
                            }
                            int num4 = reader.ReadInt32();
                            value.unitGrade = num4;
                        }
                    }
                    else
                    {
                        if (value == null)
                        {
                            BroadcastChatChannel obj7 = new BroadcastChatChannel();
                            ProtoReader.NoteObject(obj7, reader);
                            value = obj7;
                        }
                        string text2 = reader.ReadString();
                        if (text2 != null)
                        {
                        value.getPlace = text2;
                        }
                    }
                }
                else
                {
                    if (value == null)
                    {
                        BroadcastChatChannel obj8 = new BroadcastChatChannel();
                        ProtoReader.NoteObject(obj8, reader);
                        value = obj8;
                    }
                    string text3 = reader.ReadString();
                    if (text3 != null)
                    {
                    value.nickname = text3;
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    BroadcastChatChannel obj9 = new BroadcastChatChannel();
                    ProtoReader.NoteObject(obj9, reader);
                    value = obj9;
                }
                string text4 = reader.ReadString();
                if (text4 != null)
                {
                value.sNo = text4;
                }
            }
        }
        // An empty message, with no fields at all, still yields a fresh instance here, so this
        // method never returns null.
        if (value == null)
        {
        BroadcastChatChannel obj10 = new BroadcastChatChannel();
        ProtoReader.NoteObject(obj10, reader);
        value = obj10;
        }
        return value;
    }

    /// <summary>
    /// Writes the two channel ids as length-delimited fields 1 and 2, skipping either when null,
    /// then any retained unknown fields. An empty string is still written, as a zero-length field.
    /// </summary>
    private static void Write(ChangeChatChannel value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(ChangeChatChannel))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(ChangeChatChannel), value.GetType());
        }
        string field = (string)value.currentChatChannelId;
        if (field != null)
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(field, writer);
        }
        string field2 = (string)value.changeChatChannelId;
        if (field2 != null)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(field2, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Merges the two channel id fields into value or into a new ChangeChatChannel. Field 1 sets
    /// currentChatChannelId and field 2 sets changeChatChannelId, and any other field is stored as
    /// extension data.
    /// </summary>
    private static ChangeChatChannel Read(ChangeChatChannel value, ProtoReader reader)
    {
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (value == null)
                    {
                        ChangeChatChannel obj = new ChangeChatChannel();
                        ProtoReader.NoteObject(obj, reader);
                        value = obj;
                    }
                    reader.AppendExtensionData((IExtensible)value);
                }
                else
                {
                    if (value == null)
                    {
                        ChangeChatChannel obj2 = new ChangeChatChannel();
                        ProtoReader.NoteObject(obj2, reader);
                        value = obj2;
                    }
                    string text = reader.ReadString();
                    if (text != null)
                    {
                    value.changeChatChannelId = text;
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    ChangeChatChannel obj3 = new ChangeChatChannel();
                    ProtoReader.NoteObject(obj3, reader);
                    value = obj3;
                }
                string text2 = reader.ReadString();
                if (text2 != null)
                {
                value.currentChatChannelId = text2;
                }
            }
        }
        // Returns a new instance for an empty sub-message, so SendMessage's Read always gets an
        // object back for field 8.
        if (value == null)
        {
        ChangeChatChannel obj4 = new ChangeChatChannel();
        ProtoReader.NoteObject(obj4, reader);
        value = obj4;
        }
        return value;
    }

    /// <summary>
    /// ChatAll carries a single length-delimited content field numbered 1. A null content produces
    /// a message with no known fields, which reads back as an instance whose content keeps its
    /// constructor default.
    /// </summary>
    private static void Write(ChatAll value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(ChatAll))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(ChatAll), value.GetType());
        }
        // A null content is the only case that leaves field 1 out; an empty string is still
        // written with a length of 0.
        string field = (string)value.content;
        if (field != null)
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(field, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Reads field 1 into content, keeping the previous content if the read string is null. Any
    /// other field goes to extension data.
    /// </summary>
    private static ChatAll Read(ChatAll value, ProtoReader reader)
    {
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (value == null)
                {
                    ChatAll obj = new ChatAll();
                    ProtoReader.NoteObject(obj, reader);
                    value = obj;
                }
                reader.AppendExtensionData((IExtensible)value);
            }
            else
            {
                if (value == null)
                {
                    ChatAll obj2 = new ChatAll();
                    ProtoReader.NoteObject(obj2, reader);
                    value = obj2;
                }
                string text = reader.ReadString();
                if (text != null)
                {
                value.content = text;
                }
            }
        }
        if (value == null)
        {
        ChatAll obj3 = new ChatAll();
        ProtoReader.NoteObject(obj3, reader);
        value = obj3;
        }
        return value;
    }

    /// <summary>
    /// Writes icon, nickname and content as string fields 1 to 3, and createDate as 64-bit varint
    /// field 4, each only when non-null or non-zero.
    /// </summary>
    private static void Write(ChatChannel value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(ChatChannel))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(ChatChannel), value.GetType());
        }
        // The tags are 0x0A for field 1, 0x12 for field 2 and 0x1A for field 3, all
        // length-delimited.
        string field = (string)value.icon;
        if (field != null)
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(field, writer);
        }
        string field2 = (string)value.nickname;
        if (field2 != null)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(field2, writer);
        }
        string field3 = (string)value.content;
        if (field3 != null)
        {
        ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
        ProtoWriter.WriteString(field3, writer);
        }
        // createDate is a long, so it uses WriteInt64. A value of 0 is treated as unset and
        // omitted, which means a stored zero date and a missing one read back the same way.
        long field4 = (long)value.createDate;
        if (field4 != 0L)
        {
        ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
        ProtoWriter.WriteInt64(field4, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Merges ChatChannel fields 1 to 4 into value or into a new instance. createDate is read with
    /// ReadInt64 to match the writer's 64-bit encoding.
    /// </summary>
    private static ChatChannel Read(ChatChannel value, ProtoReader reader)
    {
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                        if (value == null)
                        {
                            ChatChannel obj = new ChatChannel();
                            ProtoReader.NoteObject(obj, reader);
                            value = obj;
                        }
                        reader.AppendExtensionData((IExtensible)value);
                        }
                        else
                        {
                            if (value == null)
                            {
                                ChatChannel obj2 = new ChatChannel();
                                ProtoReader.NoteObject(obj2, reader);
                                value = obj2;
                            }
                            // createDate is set whenever field 4 appears, including when the wire
                            // carries a zero.
                            long num = reader.ReadInt64();
                            value.createDate = num;
                        }
                    }
                    else
                    {
                        if (value == null)
                        {
                            ChatChannel obj3 = new ChatChannel();
                            ProtoReader.NoteObject(obj3, reader);
                            value = obj3;
                        }
                        string text = reader.ReadString();
                        if (text != null)
                        {
                        value.content = text;
                        }
                    }
                }
                else
                {
                    if (value == null)
                    {
                        ChatChannel obj4 = new ChatChannel();
                        ProtoReader.NoteObject(obj4, reader);
                        value = obj4;
                    }
                    string text2 = reader.ReadString();
                    if (text2 != null)
                    {
                    value.nickname = text2;
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    ChatChannel obj5 = new ChatChannel();
                    ProtoReader.NoteObject(obj5, reader);
                    value = obj5;
                }
                string text3 = reader.ReadString();
                if (text3 != null)
                {
                value.icon = text3;
                }
            }
        }
        if (value == null)
        {
        ChatChannel obj6 = new ChatChannel();
        ProtoReader.NoteObject(obj6, reader);
        value = obj6;
        }
        return value;
    }

    /// <summary>
    /// Writes InviteIntrusion with a mix of optional and always-present fields. sNo, uuid and
    /// nickname are skipped when null, but inviteType, intrusionId and bossId are written even when
    /// zero.
    /// </summary>
    private static void Write(InviteIntrusion value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(InviteIntrusion))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(InviteIntrusion), value.GetType());
        }
        // sNo is written whenever it is non-null, including as an empty string.
        string field = (string)value.sNo;
        if (field != null)
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(field, writer);
        }
        // There is no zero check here, so field 2 is always emitted. An inviteType of 0 costs two
        // bytes, tag 0x10 then 0x00, and reads back as an explicit 0.
        int field2 = (int)value.inviteType;
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field2, writer);
        string field3 = (string)value.uuid;
        if (field3 != null)
        {
        ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
        ProtoWriter.WriteString(field3, writer);
        }
        // intrusionId (field 4, tag 0x20) and bossId (field 5, tag 0x28) are likewise always
        // written.
        int field4 = (int)value.intrusionId;
        ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field4, writer);
        int field5 = (int)value.bossId;
        ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field5, writer);
        string field6 = (string)value.nickname;
        if (field6 != null)
        {
        ProtoWriter.WriteFieldHeader(6, WireType.String, writer);
        ProtoWriter.WriteString(field6, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Reads fields 1 to 6 into an InviteIntrusion using the writer's numbering: 1 sNo, 2
    /// inviteType, 3 uuid, 4 intrusionId, 5 bossId and 6 nickname. Unknown numbers go to extension
    /// data.
    /// </summary>
    private static InviteIntrusion Read(InviteIntrusion value, ProtoReader reader)
    {
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (fieldNumber != 5)
                            {
                                if (fieldNumber != 6)
                                {
                                if (value == null)
                                {
                                    InviteIntrusion obj = new InviteIntrusion();
                                    ProtoReader.NoteObject(obj, reader);
                                    value = obj;
                                }
                                reader.AppendExtensionData((IExtensible)value);
                                }
                                else
                                {
                                    if (value == null)
                                    {
                                        InviteIntrusion obj2 = new InviteIntrusion();
                                        ProtoReader.NoteObject(obj2, reader);
                                        value = obj2;
                                    }
                                    string text = reader.ReadString();
                                    if (text != null)
                                    {
                                    value.nickname = text;
                                    }
                                }
                            }
                            else
                            {
                                if (value == null)
                                {
                                    InviteIntrusion obj3 = new InviteIntrusion();
                                    ProtoReader.NoteObject(obj3, reader);
                                    value = obj3;
                                }
                                int num = reader.ReadInt32();
                                value.bossId = num;
                            }
                        }
                        else
                        {
                            if (value == null)
                            {
                                InviteIntrusion obj4 = new InviteIntrusion();
                                ProtoReader.NoteObject(obj4, reader);
                                value = obj4;
                            }
                            int num2 = reader.ReadInt32();
                            value.intrusionId = num2;
                        }
                    }
                    else
                    {
                        if (value == null)
                        {
                            InviteIntrusion obj5 = new InviteIntrusion();
                            ProtoReader.NoteObject(obj5, reader);
                            value = obj5;
                        }
                        string text2 = reader.ReadString();
                        if (text2 != null)
                        {
                        value.uuid = text2;
                        }
                    }
                }
                else
                {
                    if (value == null)
                    {
                        InviteIntrusion obj6 = new InviteIntrusion();
                        ProtoReader.NoteObject(obj6, reader);
                        value = obj6;
                    }
                    int num3 = reader.ReadInt32();
                    value.inviteType = num3;
                }
            }
            else
            {
                if (value == null)
                {
                    InviteIntrusion obj7 = new InviteIntrusion();
                    ProtoReader.NoteObject(obj7, reader);
                    value = obj7;
                }
                string text3 = reader.ReadString();
                if (text3 != null)
                {
                value.sNo = text3;
                }
            }
        }
        // Called with null and an empty sub-message, this returns a fresh InviteIntrusion, which
        // ReturnMessage's Read then stores in field 14's slot.
        if (value == null)
        {
        InviteIntrusion obj8 = new InviteIntrusion();
        ProtoReader.NoteObject(obj8, reader);
        value = obj8;
        }
        return value;
    }

    /// <summary>
    /// Writes authTicket as field 1 and deviceUuid as field 2, each skipped only when null,
    /// followed by retained unknown fields.
    /// </summary>
    private static void Write(Login value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(Login))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(Login), value.GetType());
        }
        string field = (string)value.authTicket;
        if (field != null)
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(field, writer);
        }
        string field2 = (string)value.deviceUuid;
        if (field2 != null)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(field2, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Merges Login fields into value or into a new instance. Field 1 is authTicket and field 2 is
    /// deviceUuid, and a repeated field keeps its last non-null value.
    /// </summary>
    private static Login Read(Login value, ProtoReader reader)
    {
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (value == null)
                    {
                        Login obj = new Login();
                        ProtoReader.NoteObject(obj, reader);
                        value = obj;
                    }
                    reader.AppendExtensionData((IExtensible)value);
                }
                else
                {
                    if (value == null)
                    {
                        Login obj2 = new Login();
                        ProtoReader.NoteObject(obj2, reader);
                        value = obj2;
                    }
                    string text = reader.ReadString();
                    if (text != null)
                    {
                    value.deviceUuid = text;
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    Login obj3 = new Login();
                    ProtoReader.NoteObject(obj3, reader);
                    value = obj3;
                }
                string text2 = reader.ReadString();
                if (text2 != null)
                {
                value.authTicket = text2;
                }
            }
        }
        if (value == null)
        {
        Login obj4 = new Login();
        ProtoReader.NoteObject(obj4, reader);
        value = obj4;
        }
        return value;
    }

    /// <summary>
    /// Writes idx as field 1 every time, even when zero, and message as field 2 only when non-null.
    /// </summary>
    private static void Write(MessageFilter value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(MessageFilter))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(MessageFilter), value.GetType());
        }
        // The tag for field 1 as a varint is 0x08, so an idx of 5 is written as 0x08 0x05 and an
        // idx of 0 as 0x08 0x00.
        int field = (int)value.idx;
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field, writer);
        string field2 = (string)value.message;
        if (field2 != null)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(field2, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Reads idx from field 1 and message from field 2 into value or into a new MessageFilter;
    /// other fields go to extension data.
    /// </summary>
    private static MessageFilter Read(MessageFilter value, ProtoReader reader)
    {
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (value == null)
                    {
                        MessageFilter obj = new MessageFilter();
                        ProtoReader.NoteObject(obj, reader);
                        value = obj;
                    }
                    reader.AppendExtensionData((IExtensible)value);
                }
                else
                {
                    if (value == null)
                    {
                        MessageFilter obj2 = new MessageFilter();
                        ProtoReader.NoteObject(obj2, reader);
                        value = obj2;
                    }
                    string text = reader.ReadString();
                    if (text != null)
                    {
                    value.message = text;
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    MessageFilter obj3 = new MessageFilter();
                    ProtoReader.NoteObject(obj3, reader);
                    value = obj3;
                }
                int num = reader.ReadInt32();
                value.idx = num;
            }
        }
        if (value == null)
        {
        MessageFilter obj4 = new MessageFilter();
        ProtoReader.NoteObject(obj4, reader);
        value = obj4;
        }
        return value;
    }

    /// <summary>
    /// Writes a standalone Method value as field 1 followed by its number. Only values 0 through 13
    /// are accepted, and the switch maps each one to the same integer.
    /// </summary>
    private static void Write(Method value, ProtoWriter writer)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        switch (value)
        {
        // Any Method value outside 0 to 13, for example one produced by casting 14, reaches this
        // branch, and ThrowEnumException raises an error instead of writing a number.
        default:
        {
        ProtoWriter.ThrowEnumException(writer, value);
        break;
        }
        case 0:
        {
        ProtoWriter.WriteInt32(0, writer);
        break;
        }
        case (Method)1:
        {
        ProtoWriter.WriteInt32(1, writer);
        break;
        }
        case (Method)2:
        {
        ProtoWriter.WriteInt32(2, writer);
        break;
        }
        case (Method)3:
        {
        ProtoWriter.WriteInt32(3, writer);
        break;
        }
        case (Method)4:
        {
        ProtoWriter.WriteInt32(4, writer);
        break;
        }
        case (Method)5:
        {
        ProtoWriter.WriteInt32(5, writer);
        break;
        }
        case (Method)6:
        {
        ProtoWriter.WriteInt32(6, writer);
        break;
        }
        case (Method)7:
        {
        ProtoWriter.WriteInt32(7, writer);
        break;
        }
        case (Method)8:
        {
        ProtoWriter.WriteInt32(8, writer);
        break;
        }
        case (Method)9:
        {
        ProtoWriter.WriteInt32(9, writer);
        break;
        }
        case (Method)10:
        {
        ProtoWriter.WriteInt32(10, writer);
        break;
        }
        case (Method)11:
        {
        ProtoWriter.WriteInt32(11, writer);
        break;
        }
        case (Method)12:
        {
        ProtoWriter.WriteInt32(12, writer);
        break;
        }
        case (Method)13:
        {
        ProtoWriter.WriteInt32(13, writer);
        break;
        }
        }
    }

    /// <summary>
    /// Reads one Int32 from the current position and converts it to Method. Only 0 through 13 are
    /// accepted; any other number is rejected by ThrowEnumException.
    /// </summary>
    private static Method Read(Method value, ProtoReader reader)
    {
        // result starts at the default value 0 and is replaced by the matching case.
        Method result = default(Method);
        int num = reader.ReadInt32();
        switch (num)
        {
        default:
        {
            reader.ThrowEnumException(typeof(Method), num);
            break;
        }
        case 0:
        {
            result = (Method)0;
            break;
        }
        case 1:
        {
            result = (Method)1;
            break;
        }
        case 2:
        {
            result = (Method)2;
            break;
        }
        case 3:
        {
            result = (Method)3;
            break;
        }
        case 4:
        {
            result = (Method)4;
            break;
        }
        case 5:
        {
            result = (Method)5;
            break;
        }
        case 6:
        {
            result = (Method)6;
            break;
        }
        case 7:
        {
            result = (Method)7;
            break;
        }
        case 8:
        {
            result = (Method)8;
            break;
        }
        case 9:
        {
            result = (Method)9;
            break;
        }
        case 10:
        {
            result = (Method)10;
            break;
        }
        case 11:
        {
            result = (Method)11;
            break;
        }
        case 12:
        {
            result = (Method)12;
            break;
        }
        case 13:
        {
            result = (Method)13;
            break;
        }
        }
        return result;
    }

    /// <summary>
    /// Writes a ReturnMessage envelope in this order: scalar fields 1 to 6, the method enum as
    /// field 7, string fields 8 to 10, up to four nested payloads as sub-messages 11 to 14, and
    /// finally any retained unknown fields. seq and result are always written; the rest are skipped
    /// when null, empty or zero.
    /// </summary>
    private static void Write(ReturnMessage value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(ReturnMessage))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(ReturnMessage), value.GetType());
        }
        // seq has no zero check, so field 1 always appears; a seq of 0 is written as 0x08 0x00.
        long field = (long)value.seq;
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt64(field, writer);
        long field2 = (long)value.currentDate;
        if (field2 != 0L)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt64(field2, writer);
        }
        // result is also written unconditionally, as field 3 with tag 0x18.
        int field3 = (int)value.result;
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field3, writer);
        // message is skipped when it is null or empty, so an empty string cannot be told apart
        // from an absent one after reading.
        string field4 = (string)value.message;
        if (field4 != null)
        {
            if (field4 != "")
            {
            ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
            ProtoWriter.WriteString(field4, writer);
            }
        }
        // status (field 5, tag 0x28) is omitted at 0.
        int field5 = (int)value.status;
        if (field5 != 0)
        {
        ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
        ProtoWriter.WriteInt32(field5, writer);
        }
        // transactionId is a 64-bit field 6 (tag 0x30), written with WriteInt64 and omitted at 0.
        long field6 = (long)value.transactionId;
        if (field6 != 0L)
        {
        ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
        ProtoWriter.WriteInt64(field6, writer);
        }
        // A method of 0 is treated as unset and omitted. For any other value, the header for field
        // 7 (tag 0x38) is written, and the switch then writes the number if it lies in 1 to 13 or
        // raises an enum error otherwise.
        Method field7 = (Method)value.method;
        if (field7 != (Method)0)
        {
        ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
            switch (field7)
            {
            default:
            {
                ProtoWriter.ThrowEnumException(writer, field7);
                break;
            }
            case 0:
            {
                ProtoWriter.WriteInt32(0, writer);
                break;
            }
            case (Method)1:
            {
                ProtoWriter.WriteInt32(1, writer);
                break;
            }
            case (Method)2:
            {
                ProtoWriter.WriteInt32(2, writer);
                break;
            }
            case (Method)3:
            {
                ProtoWriter.WriteInt32(3, writer);
                break;
            }
            case (Method)4:
            {
                ProtoWriter.WriteInt32(4, writer);
                break;
            }
            case (Method)5:
            {
                ProtoWriter.WriteInt32(5, writer);
                break;
            }
            case (Method)6:
            {
                ProtoWriter.WriteInt32(6, writer);
                break;
            }
            case (Method)7:
            {
                ProtoWriter.WriteInt32(7, writer);
                break;
            }
            case (Method)8:
            {
                ProtoWriter.WriteInt32(8, writer);
                break;
            }
            case (Method)9:
            {
                ProtoWriter.WriteInt32(9, writer);
                break;
            }
            case (Method)10:
            {
                ProtoWriter.WriteInt32(10, writer);
                break;
            }
            case (Method)11:
            {
                ProtoWriter.WriteInt32(11, writer);
                break;
            }
            case (Method)12:
            {
                ProtoWriter.WriteInt32(12, writer);
                break;
            }
            case (Method)13:
            {
                ProtoWriter.WriteInt32(13, writer);
                break;
            }
            }
        }
        // sNo, nickname and chatChannelId (fields 8, 9 and 10) follow the same rule as message:
        // both null and empty values are left out.
        string field8 = (string)value.sNo;
        if (field8 != null)
        {
            if (field8 != "")
            {
            ProtoWriter.WriteFieldHeader(8, WireType.String, writer);
            ProtoWriter.WriteString(field8, writer);
            }
        }
        string field9 = (string)value.nickname;
        if (field9 != null)
        {
            if (field9 != "")
            {
            ProtoWriter.WriteFieldHeader(9, WireType.String, writer);
            ProtoWriter.WriteString(field9, writer);
            }
        }
        string field10 = (string)value.chatChannelId;
        if (field10 != null)
        {
            if (field10 != "")
            {
            ProtoWriter.WriteFieldHeader(10, WireType.String, writer);
            ProtoWriter.WriteString(field10, writer);
            }
        }
        // Nested payloads are written as length-delimited sub-messages. Field 11 uses tag (11 <<
        // 3) | 2 = 0x5A, and its bytes come from the ChatAll Write overload.
        ChatAll field11 = (ChatAll)value.chatAll;
        if (field11 != null)
        {
        ProtoWriter.WriteFieldHeader(11, WireType.String, writer);
        // StartSubItem and EndSubItem bracket the nested Write so the writer can place the
        // sub-message's length prefix. Each token is ended right after its nested Write, before
        // the next field starts.
        SubItemToken token = ProtoWriter.StartSubItem((object)field11, writer);
        Write(field11, writer);
        ProtoWriter.EndSubItem(token, writer);
        }
        // Field 12 (tag 0x62) holds chatChannel, field 13 (0x6A) holds broadcastChatChannel and
        // field 14 (0x72) holds inviteIntrusion, each written only when non-null.
        ChatChannel field12 = (ChatChannel)value.chatChannel;
        if (field12 != null)
        {
        ProtoWriter.WriteFieldHeader(12, WireType.String, writer);
        SubItemToken token2 = ProtoWriter.StartSubItem((object)field12, writer);
        Write(field12, writer);
        ProtoWriter.EndSubItem(token2, writer);
        }
        BroadcastChatChannel field13 = (BroadcastChatChannel)value.broadcastChatChannel;
        if (field13 != null)
        {
        ProtoWriter.WriteFieldHeader(13, WireType.String, writer);
        SubItemToken token3 = ProtoWriter.StartSubItem((object)field13, writer);
        Write(field13, writer);
        ProtoWriter.EndSubItem(token3, writer);
        }
        InviteIntrusion field14 = (InviteIntrusion)value.inviteIntrusion;
        if (field14 != null)
        {
        ProtoWriter.WriteFieldHeader(14, WireType.String, writer);
        SubItemToken token4 = ProtoWriter.StartSubItem((object)field14, writer);
        Write(field14, writer);
        ProtoWriter.EndSubItem(token4, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Reads a ReturnMessage, merging into value or into a new instance. Scalars and strings are
    /// read directly, field 7 is decoded into the Method enum, and fields 11 to 14 are read as
    /// sub-messages by the payload types' own Read overloads.
    /// </summary>
    private static ReturnMessage Read(ReturnMessage value, ProtoReader reader)
    {
        // result holds the decoded Method for field 7. It lives outside the loop, and every
        // accepted number assigns it before value.method is set.
        Method result = default(Method);
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (fieldNumber != 5)
                            {
                                if (fieldNumber != 6)
                                {
                                    if (fieldNumber != 7)
                                    {
                                        if (fieldNumber != 8)
                                        {
                                            if (fieldNumber != 9)
                                            {
                                                if (fieldNumber != 10)
                                                {
                                                    if (fieldNumber != 11)
                                                    {
                                                        if (fieldNumber != 12)
                                                        {
                                                            if (fieldNumber != 13)
                                                            {
                                                                if (fieldNumber != 14)
                                                                {
                                                                if (value == null)
                                                                {
                                                                    ReturnMessage obj = new ReturnMessage();
                                                                    ProtoReader.NoteObject(obj, reader);
                                                                    value = obj;
                                                                }
                                                                reader.AppendExtensionData((IExtensible)value);
                                                                }
                                                                else
                                                                {
                                                                    if (value == null)
                                                                    {
                                                                        ReturnMessage obj2 = new ReturnMessage();
                                                                        ProtoReader.NoteObject(obj2, reader);
                                                                        value = obj2;
                                                                    }
                                                                    // The current payload is passed into Read, so a
                                                                    // second field 14 merges into the existing
                                                                    // InviteIntrusion rather than replacing it.
                                                                    InviteIntrusion inviteIntrusionId = value.inviteIntrusion;
                                                                    // StartSubItem reads the length prefix and limits
                                                                    // the reader to that many bytes, so the nested
                                                                    // Read's loop ends at the sub-message boundary when
                                                                    // ReadFieldHeader returns zero. EndSubItem then
                                                                    // restores the outer limit.
                                                                    SubItemToken token = ProtoReader.StartSubItem(reader);
                                                                    InviteIntrusion obj3 = Read(inviteIntrusionId, reader);
                                                                    ProtoReader.EndSubItem(token, reader);
                                                                    InviteIntrusion obj4 = obj3;
                                                                    // Stores the merged or new payload. The nested Read
                                                                    // creates an instance when none existed, so even an
                                                                    // empty sub-message sets a non-null inviteIntrusion.
                                                                    if ((object)obj4 != null)
                                                                    {
                                                                    value.inviteIntrusion = obj4;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (value == null)
                                                                {
                                                                    ReturnMessage obj5 = new ReturnMessage();
                                                                    ProtoReader.NoteObject(obj5, reader);
                                                                    value = obj5;
                                                                }
                                                                // broadcastChatChannel follows the same
                                                                // merge-then-store pattern, for field 13.
                                                                BroadcastChatChannel broadcastChatChannelId = value.broadcastChatChannel;
                                                                SubItemToken token2 = ProtoReader.StartSubItem(reader);
                                                                BroadcastChatChannel obj6 = Read(broadcastChatChannelId, reader);
                                                                ProtoReader.EndSubItem(token2, reader);
                                                                BroadcastChatChannel obj7 = obj6;
                                                                if ((object)obj7 != null)
                                                                {
                                                                value.broadcastChatChannel = obj7;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (value == null)
                                                            {
                                                                ReturnMessage obj8 = new ReturnMessage();
                                                                ProtoReader.NoteObject(obj8, reader);
                                                                value = obj8;
                                                            }
                                                            // chatChannel, field 12, is merged the same way, so
                                                            // fields already set on an existing ChatChannel
                                                            // survive unless the sub-message overrides them.
                                                            ChatChannel chatChannelId = value.chatChannel;
                                                            SubItemToken token3 = ProtoReader.StartSubItem(reader);
                                                            ChatChannel obj9 = Read(chatChannelId, reader);
                                                            ProtoReader.EndSubItem(token3, reader);
                                                            ChatChannel obj10 = obj9;
                                                            if ((object)obj10 != null)
                                                            {
                                                            value.chatChannel = obj10;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (value == null)
                                                        {
                                                            ReturnMessage obj11 = new ReturnMessage();
                                                            ProtoReader.NoteObject(obj11, reader);
                                                            value = obj11;
                                                        }
                                                        ChatAll chatAllId = value.chatAll;
                                                        SubItemToken token4 = ProtoReader.StartSubItem(reader);
                                                        ChatAll obj12 = Read(chatAllId, reader);
                                                        ProtoReader.EndSubItem(token4, reader);
                                                        ChatAll obj13 = obj12;
                                                        if ((object)obj13 != null)
                                                        {
                                                        value.chatAll = obj13;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (value == null)
                                                    {
                                                        ReturnMessage obj14 = new ReturnMessage();
                                                        ProtoReader.NoteObject(obj14, reader);
                                                        value = obj14;
                                                    }
                                                    // chatChannelId accepts any non-null string from the
                                                    // wire, including an empty one.
                                                    string text = reader.ReadString();
                                                    if (text != null)
                                                    {
                                                    value.chatChannelId = text;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (value == null)
                                                {
                                                    ReturnMessage obj15 = new ReturnMessage();
                                                    ProtoReader.NoteObject(obj15, reader);
                                                    value = obj15;
                                                }
                                                string text2 = reader.ReadString();
                                                if (text2 != null)
                                                {
                                                value.nickname = text2;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (value == null)
                                            {
                                                ReturnMessage obj16 = new ReturnMessage();
                                                ProtoReader.NoteObject(obj16, reader);
                                                value = obj16;
                                            }
                                            string text3 = reader.ReadString();
                                            if (text3 != null)
                                            {
                                            value.sNo = text3;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (value == null)
                                        {
                                            ReturnMessage obj17 = new ReturnMessage();
                                            ProtoReader.NoteObject(obj17, reader);
                                            value = obj17;
                                        }
                                        // The number is mapped onto Method through the chain
                                        // below, which accepts 0 to 13; for example, 7 sets result
                                        // to (Method)7.
                                        int num = reader.ReadInt32();
                                        if (num != 0)
                                        {
                                            if (num != 1)
                                            {
                                                if (num != 2)
                                                {
                                                    if (num != 3)
                                                    {
                                                        if (num != 4)
                                                        {
                                                            if (num != 5)
                                                            {
                                                                if (num != 6)
                                                                {
                                                                    if (num != 7)
                                                                    {
                                                                        if (num != 8)
                                                                        {
                                                                            if (num != 9)
                                                                            {
                                                                                if (num != 10)
                                                                                {
                                                                                    if (num != 11)
                                                                                    {
                                                                                        if (num != 12)
                                                                                        {
                                                                                            if (num != 13)
                                                                                            {
                                                                                            // Any other number, such as 14 or -1, is rejected
                                                                                            // here with an enum error, and reading stops.
                                                                                            reader.ThrowEnumException(typeof(Method), num);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                result = (Method)13;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            result = (Method)12;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        result = (Method)11;
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    result = (Method)10;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                result = (Method)9;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            result = (Method)8;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        result = (Method)7;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    result = (Method)6;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                result = (Method)5;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            result = (Method)4;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        result = (Method)3;
                                                    }
                                                }
                                                else
                                                {
                                                    result = (Method)2;
                                                }
                                            }
                                            else
                                            {
                                                result = (Method)1;
                                            }
                                        }
                                        else
                                        {
                                            result = (Method)0;
                                        }
                                        // value.method is set from the decoded result, so a field
                                        // 7 carrying 0 sets the method to 0 explicitly.
                                        value.method = result;
                                    }
                                }
                                else
                                {
                                    if (value == null)
                                    {
                                        ReturnMessage obj19 = new ReturnMessage();
                                        ProtoReader.NoteObject(obj19, reader);
                                        value = obj19;
                                    }
                                    // transactionId is read with ReadInt64 to match the writer's
                                    // 64-bit encoding of field 6.
                                    long num2 = reader.ReadInt64();
                                    value.transactionId = num2;
                                }
                            }
                            else
                            {
                                if (value == null)
                                {
                                    ReturnMessage obj20 = new ReturnMessage();
                                    ProtoReader.NoteObject(obj20, reader);
                                    value = obj20;
                                }
                                int num3 = reader.ReadInt32();
                                value.status = num3;
                            }
                        }
                        else
                        {
                            if (value == null)
                            {
                                ReturnMessage obj21 = new ReturnMessage();
                                ProtoReader.NoteObject(obj21, reader);
                                value = obj21;
                            }
                            string text4 = reader.ReadString();
                            if (text4 != null)
                            {
                            value.message = text4;
                            }
                        }
                    }
                    else
                    {
                        if (value == null)
                        {
                            ReturnMessage obj22 = new ReturnMessage();
                            ProtoReader.NoteObject(obj22, reader);
                            value = obj22;
                        }
                        int num4 = reader.ReadInt32();
                        // result, field 3, is assigned as read, including zero.
                        value.result = num4;
                    }
                }
                else
                {
                    if (value == null)
                    {
                        ReturnMessage obj23 = new ReturnMessage();
                        ProtoReader.NoteObject(obj23, reader);
                        value = obj23;
                    }
                    long num5 = reader.ReadInt64();
                    // currentDate, field 2, is a 64-bit value that the writer omits at 0, so it
                    // keeps its prior value when absent.
                    value.currentDate = num5;
                }
            }
            else
            {
                if (value == null)
                {
                    ReturnMessage obj24 = new ReturnMessage();
                    ProtoReader.NoteObject(obj24, reader);
                    value = obj24;
                }
                long num6 = reader.ReadInt64();
                value.seq = num6;
            }
        }
        // With no fields at all, this returns a new ReturnMessage whose members keep their
        // constructor defaults.
        if (value == null)
        {
        ReturnMessage obj25 = new ReturnMessage();
        ProtoReader.NoteObject(obj25, reader);
        value = obj25;
        }
        return value;
    }

    /// <summary>
    /// Writes a SendMessage in this order: seq always as field 1, sNo as field 2 when non-null,
    /// method always as field 3, and chatChannelId as field 4 when non-empty. The Login, ChatAll,
    /// ChatChannel and ChangeChatChannel payloads follow as sub-messages 5 to 8, then any retained
    /// unknown fields.
    /// </summary>
    private static void Write(SendMessage value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(SendMessage))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(SendMessage), value.GetType());
        }
        // seq is written even when zero, for example as 0x08 0x00 for a seq of 0.
        long field = (long)value.seq;
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt64(field, writer);
        string field2 = (string)value.sNo;
        if (field2 != null)
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(field2, writer);
        }
        // Unlike in ReturnMessage, method has no zero check here. Field 3 (tag 0x18) is always
        // written, and a value outside 0 to 13 raises an enum error.
        Method field3 = (Method)value.method;
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        switch (field3)
        {
        default:
        {
        ProtoWriter.ThrowEnumException(writer, field3);
        break;
        }
        case 0:
        {
        ProtoWriter.WriteInt32(0, writer);
        break;
        }
        case (Method)1:
        {
        ProtoWriter.WriteInt32(1, writer);
        break;
        }
        case (Method)2:
        {
        ProtoWriter.WriteInt32(2, writer);
        break;
        }
        case (Method)3:
        {
        ProtoWriter.WriteInt32(3, writer);
        break;
        }
        case (Method)4:
        {
        ProtoWriter.WriteInt32(4, writer);
        break;
        }
        case (Method)5:
        {
        ProtoWriter.WriteInt32(5, writer);
        break;
        }
        case (Method)6:
        {
        ProtoWriter.WriteInt32(6, writer);
        break;
        }
        case (Method)7:
        {
        ProtoWriter.WriteInt32(7, writer);
        break;
        }
        case (Method)8:
        {
        ProtoWriter.WriteInt32(8, writer);
        break;
        }
        case (Method)9:
        {
        ProtoWriter.WriteInt32(9, writer);
        break;
        }
        case (Method)10:
        {
        ProtoWriter.WriteInt32(10, writer);
        break;
        }
        case (Method)11:
        {
        ProtoWriter.WriteInt32(11, writer);
        break;
        }
        case (Method)12:
        {
        ProtoWriter.WriteInt32(12, writer);
        break;
        }
        case (Method)13:
        {
        ProtoWriter.WriteInt32(13, writer);
        break;
        }
        }
        // chatChannelId skips both null and empty values, while sNo above skips only null, so an
        // empty sNo is sent as a zero-length field.
        string field4 = (string)value.chatChannelId;
        if (field4 != null)
        {
            if (field4 != "")
            {
            ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
            ProtoWriter.WriteString(field4, writer);
            }
        }
        // Login goes in field 5 as a length-delimited sub-message with tag (5 << 3) | 2 = 0x2A.
        // ChatAll, ChatChannel and ChangeChatChannel follow as fields 6, 7 and 8.
        Login field5 = (Login)value.login;
        if (field5 != null)
        {
        ProtoWriter.WriteFieldHeader(5, WireType.String, writer);
        SubItemToken token = ProtoWriter.StartSubItem((object)field5, writer);
        Write(field5, writer);
        ProtoWriter.EndSubItem(token, writer);
        }
        ChatAll field6 = (ChatAll)value.chatAll;
        if (field6 != null)
        {
        ProtoWriter.WriteFieldHeader(6, WireType.String, writer);
        SubItemToken token2 = ProtoWriter.StartSubItem((object)field6, writer);
        Write(field6, writer);
        ProtoWriter.EndSubItem(token2, writer);
        }
        ChatChannel field7 = (ChatChannel)value.chatChannel;
        if (field7 != null)
        {
        ProtoWriter.WriteFieldHeader(7, WireType.String, writer);
        SubItemToken token3 = ProtoWriter.StartSubItem((object)field7, writer);
        Write(field7, writer);
        ProtoWriter.EndSubItem(token3, writer);
        }
        ChangeChatChannel field8 = (ChangeChatChannel)value.changeChatChannel;
        if (field8 != null)
        {
        ProtoWriter.WriteFieldHeader(8, WireType.String, writer);
        SubItemToken token4 = ProtoWriter.StartSubItem((object)field8, writer);
        Write(field8, writer);
        ProtoWriter.EndSubItem(token4, writer);
        }
        ProtoWriter.AppendExtensionData((IExtensible)value, writer);
    }

    /// <summary>
    /// Reads a SendMessage, merging into value or into a new instance. Field 3 is decoded into
    /// Method with the same 0 to 13 range as the writer, and fields 5 to 8 are read as nested
    /// sub-messages.
    /// </summary>
    private static SendMessage Read(SendMessage value, ProtoReader reader)
    {
        Method result = default(Method);
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (fieldNumber != 5)
                            {
                                if (fieldNumber != 6)
                                {
                                    if (fieldNumber != 7)
                                    {
                                        if (fieldNumber != 8)
                                        {
                                        if (value == null)
                                        {
                                            SendMessage obj = new SendMessage();
                                            ProtoReader.NoteObject(obj, reader);
                                            value = obj;
                                        }
                                        reader.AppendExtensionData((IExtensible)value);
                                        }
                                        else
                                        {
                                            if (value == null)
                                            {
                                                SendMessage obj2 = new SendMessage();
                                                ProtoReader.NoteObject(obj2, reader);
                                                value = obj2;
                                            }
                                            // Passing the existing changeChatChannel in lets a
                                            // repeated field 8 merge into it.
                                            ChangeChatChannel changeChatChannelId = value.changeChatChannel;
                                            SubItemToken token = ProtoReader.StartSubItem(reader);
                                            ChangeChatChannel obj3 = Read(changeChatChannelId, reader);
                                            ProtoReader.EndSubItem(token, reader);
                                            ChangeChatChannel obj4 = obj3;
                                            if ((object)obj4 != null)
                                            {
                                            value.changeChatChannel = obj4;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (value == null)
                                        {
                                            SendMessage obj5 = new SendMessage();
                                            ProtoReader.NoteObject(obj5, reader);
                                            value = obj5;
                                        }
                                        ChatChannel chatChannelId = value.chatChannel;
                                        SubItemToken token2 = ProtoReader.StartSubItem(reader);
                                        ChatChannel obj6 = Read(chatChannelId, reader);
                                        ProtoReader.EndSubItem(token2, reader);
                                        ChatChannel obj7 = obj6;
                                        if ((object)obj7 != null)
                                        {
                                        value.chatChannel = obj7;
                                        }
                                    }
                                }
                                else
                                {
                                    if (value == null)
                                    {
                                        SendMessage obj8 = new SendMessage();
                                        ProtoReader.NoteObject(obj8, reader);
                                        value = obj8;
                                    }
                                    ChatAll chatAllId = value.chatAll;
                                    SubItemToken token3 = ProtoReader.StartSubItem(reader);
                                    ChatAll obj9 = Read(chatAllId, reader);
                                    ProtoReader.EndSubItem(token3, reader);
                                    ChatAll obj10 = obj9;
                                    if ((object)obj10 != null)
                                    {
                                    value.chatAll = obj10;
                                    }
                                }
                            }
                            else
                            {
                                if (value == null)
                                {
                                    SendMessage obj11 = new SendMessage();
                                    ProtoReader.NoteObject(obj11, reader);
                                    value = obj11;
                                }
                                // Login from field 5 is read inside its own sub-item limits, so
                                // its loop stops at the end of the Login bytes rather than at the
                                // end of the SendMessage.
                                Login loginId = value.login;
                                SubItemToken token4 = ProtoReader.StartSubItem(reader);
                                Login obj12 = Read(loginId, reader);
                                ProtoReader.EndSubItem(token4, reader);
                                Login obj13 = obj12;
                                if ((object)obj13 != null)
                                {
                                value.login = obj13;
                                }
                            }
                        }
                        else
                        {
                            if (value == null)
                            {
                                SendMessage obj14 = new SendMessage();
                                ProtoReader.NoteObject(obj14, reader);
                                value = obj14;
                            }
                            string text = reader.ReadString();
                            if (text != null)
                            {
                            value.chatChannelId = text;
                            }
                        }
                    }
                    else
                    {
                        if (value == null)
                        {
                            SendMessage obj15 = new SendMessage();
                            ProtoReader.NoteObject(obj15, reader);
                            value = obj15;
                        }
                        // Decodes the number the same way as ReturnMessage's field 7: 0 through 13
                        // map to Method, and anything else is rejected through ThrowEnumException.
                        int num = reader.ReadInt32();
                        if (num != 0)
                        {
                            if (num != 1)
                            {
                                if (num != 2)
                                {
                                    if (num != 3)
                                    {
                                        if (num != 4)
                                        {
                                            if (num != 5)
                                            {
                                                if (num != 6)
                                                {
                                                    if (num != 7)
                                                    {
                                                        if (num != 8)
                                                        {
                                                            if (num != 9)
                                                            {
                                                                if (num != 10)
                                                                {
                                                                    if (num != 11)
                                                                    {
                                                                        if (num != 12)
                                                                        {
                                                                            if (num != 13)
                                                                            {
                                                                            reader.ThrowEnumException(typeof(Method), num);
                                                                            }
                                                                            else
                                                                            {
                                                                                result = (Method)13;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            result = (Method)12;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        result = (Method)11;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    result = (Method)10;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                result = (Method)9;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            result = (Method)8;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        result = (Method)7;
                                                    }
                                                }
                                                else
                                                {
                                                    result = (Method)6;
                                                }
                                            }
                                            else
                                            {
                                                result = (Method)5;
                                            }
                                        }
                                        else
                                        {
                                            result = (Method)4;
                                        }
                                    }
                                    else
                                    {
                                        result = (Method)3;
                                    }
                                }
                                else
                                {
                                    result = (Method)2;
                                }
                            }
                            else
                            {
                                result = (Method)1;
                            }
                        }
                        else
                        {
                            result = (Method)0;
                        }
                        // Assigned only inside the field-3 branch, so a SendMessage without field
                        // 3 keeps the method already on value, or the default of a new instance.
                        value.method = result;
                    }
                }
                else
                {
                    if (value == null)
                    {
                        SendMessage obj17 = new SendMessage();
                        ProtoReader.NoteObject(obj17, reader);
                        value = obj17;
                    }
                    string text2 = reader.ReadString();
                    if (text2 != null)
                    {
                    value.sNo = text2;
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    SendMessage obj18 = new SendMessage();
                    ProtoReader.NoteObject(obj18, reader);
                    value = obj18;
                }
                // seq is read as a 64-bit varint to match WriteInt64 in the writer.
                long num2 = reader.ReadInt64();
                value.seq = num2;
            }
        }
        // Empty input gives a new SendMessage, so callers never receive null from this method.
        if (value == null)
        {
        SendMessage obj19 = new SendMessage();
        ProtoReader.NoteObject(obj19, reader);
        value = obj19;
        }
        return value;
    }

    /// <summary>
    /// Maps a type to its key by its position in knownTypes, using IList.IndexOf. Only an exact
    /// Type match counts, so subclasses and unlisted types get -1.
    /// </summary>
    protected override int GetKeyImpl(Type type)
    {
        return ((IList)knownTypes).IndexOf(type);
    }

    /// <summary>
    /// Dispatches by key to the matching Write overload. The key is the index from GetKeyImpl, so
    /// key 5 casts value to Login. The cast throws if value does not match the key's type, and a
    /// key outside 0 to 9 writes nothing.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter writer)
    {
        switch (key)
        {
        case 0:
        Write((BroadcastChatChannel)value, writer);
break;
        
        case 1:
        Write((ChangeChatChannel)value, writer);
break;
        
        case 2:
        Write((ChatAll)value, writer);
break;
        
        case 3:
        Write((ChatChannel)value, writer);
break;
        
        case 4:
        Write((InviteIntrusion)value, writer);
break;
        
        case 5:
        Write((Login)value, writer);
break;
        
        case 6:
        Write((MessageFilter)value, writer);
break;
        
        case 7:
        // Key 7 is the Method enum, written through its own overload, which adds a field-1 header
        // before the number.
        Write((Method)value, writer);
break;
        
        case 8:
        Write((ReturnMessage)value, writer);
break;
        
        case 9:
        Write((SendMessage)value, writer);
break;
        
        }
    }

    /// <summary>
    /// Dispatches by key to the matching Read overload, passing the existing value, or null, for
    /// merging. It returns the resulting object, or null for a key outside 0 to 9.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        switch (key)
        {
        case 0:
        return Read((BroadcastChatChannel)value, source);
        
        case 1:
        return Read((ChangeChatChannel)value, source);
        
        case 2:
        return Read((ChatAll)value, source);
        
        case 3:
        return Read((ChatChannel)value, source);
        
        case 4:
        return Read((InviteIntrusion)value, source);
        
        case 5:
        return Read((Login)value, source);
        
        case 6:
        return Read((MessageFilter)value, source);
        
        case 7:
        // Method is a value type, so a null value cannot be unboxed to it directly; ReadMethod
        // handles that case.
        return ReadMethod(value, source);
        
        case 8:
        return Read((ReturnMessage)value, source);
        
        case 9:
        return Read((SendMessage)value, source);
        
        }
        return null;
    }

    /// <summary>
    /// Unboxes value to Method when it is present, and otherwise passes default(Method), which is
    /// 0, before reading the enum number from source.
    /// </summary>
    internal static object ReadMethod(object value, ProtoReader source)
    {
        if (value != null)
        {
        return Read((Method)value, source);
        }
        return Read(default(Method), source);
    }
}
