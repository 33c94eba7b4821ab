/*
 * Two checks that need no server: the hand-written chat serializer against protobuf-net's runtime
 * model, byte for byte and read back, and the sprite-sheet script moving the texture offset as the
 * frame loop advances Time.time.
 */
using System.IO;
using BravelyChronicle;
using ProtoBuf.Meta;
using UnityEngine;
using Xunit;

public class EngineCoreTests
{
    /// <summary>
    /// Takes any TypeModel, so the hand-written serializer and a fresh RuntimeTypeModel encode the
    /// same message in the same way and can be compared.
    /// </summary>
    static byte[] Write(ProtoBuf.Meta.TypeModel model, object msg)
    {
        var ms = new MemoryStream();
        model.Serialize(ms, msg);
        return ms.ToArray();
    }

    // 003's messages through 004's hand-written serializer: read back field by field, and the bytes are
    // protobuf-net's own encoding of the same message.
    [Fact]
    public void ChatMessages_RoundTrip_AndMatchProtobufNet()
    {
        var ser = new ChatMessageSerializer();
        // Create gives a model with no earlier configuration, which lays the messages out from
        // their attributes.
        var runtime = RuntimeTypeModel.Create();

        var send = new SendMessage { seq = 300, sNo = "S-1", method = Method.LOGIN, chatChannelId = "ch7",
                                     login = new Login { authTicket = "ticket", deviceUuid = "uuid-1" } };
        var sendBytes = Write(ser, send);
        Assert.Equal(Write(runtime, send), sendBytes);
        var s = (SendMessage)ser.Deserialize(new MemoryStream(sendBytes), null, typeof(SendMessage));
        Assert.Equal((300L, "S-1", Method.LOGIN, "ch7"), (s.seq, s.sNo, s.method, s.chatChannelId));
        Assert.Equal(("ticket", "uuid-1"), (s.login.authTicket, s.login.deviceUuid));
        // An unset submessage is not written, so it reads back as null.
        Assert.Null(s.chatAll);

        var ret = new ReturnMessage { seq = 300, currentDate = 1700000000000, result = -1, message = "bad", status = 2,
                                      transactionId = 9, method = Method.CHAT_ALL, sNo = "S-1", nickname = "nick",
                                      chatAll = new ChatAll { content = "hello" } };
        var retBytes = Write(ser, ret);
        Assert.Equal(Write(runtime, ret), retBytes);
        var r = (ReturnMessage)ser.Deserialize(new MemoryStream(retBytes), null, typeof(ReturnMessage));
        Assert.Equal((300L, 1700000000000L, -1, "bad", 2, 9L), (r.seq, r.currentDate, r.result, r.message, r.status, r.transactionId));
        // ret never sets chatChannelId, yet the test expects it to read back as the empty string,
        // not null.
        Assert.Equal((Method.CHAT_ALL, "S-1", "nick", "", "hello"), (r.method, r.sNo, r.nickname, r.chatChannelId, r.chatAll.content));
    }

    // 001's sprite-sheet script on a renderer, ticked by the frame loop: 4x2 frames at 24 fps.
    [Fact]
    public void SpriteSheet_StepsTextureOffsetThroughFrames()
    {
        EngineLoop.Reset();
        var go = new GameObject("sheet");
        var renderer = go.AddComponent<Renderer>();
        // A null shader is enough, because the test reads only texture offset and scale.
        renderer.material = new Material((Shader)null);
        go.AddComponent<CT02_AnimationSpriteSheet1>();

        EngineLoop.Step(5f / 24f + 0.001f);         // Time.time just past frame 5
        var m = go.GetComponent<Renderer>().material;
        // Frame 5 of a 4x2 sheet: column 5 % 4 = 1 gives u = 0.25, and row 5 / 4 = 1 gives v = 0,
        // since rows count down from the top row at v = 0.5; the scale is one cell, 1/4 by 1/2.
        Assert.Equal(new Vector2(0.25f, 0f), m.GetTextureOffset("_MainTex"));
        Assert.Equal(new Vector2(0.25f, 0.5f), m.GetTextureScale("_MainTex"));

        EngineLoop.Step(1f / 24f);                   // frame 6
        Assert.Equal(new Vector2(0.5f, 0f), m.GetTextureOffset("_MainTex"));
        EngineLoop.Step(2f / 24f);                   // frame 8 wraps to frame 0: top row
        Assert.Equal(new Vector2(0f, 0.5f), m.GetTextureOffset("_MainTex"));
    }
}
