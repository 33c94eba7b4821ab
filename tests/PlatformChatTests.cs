using System;
using System.Reflection;
using BravelyChronicle;
using CaldaNix;
using EVDANO.Renrelia;
using Servers.Chat;
using Servers.Game;
using Servers.Launching;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// The account link of the options through the RENRELIA module, part 002's Facebook sign-in and the launching stand-in's
/// members; the debug chat window on the chat stand-in; the director test scene's camera animation.
/// </summary>
public class PlatformChatTests : IDisposable
{
    public PlatformChatTests()
    {
        NewEngine("platform-chat");
        Global.LoginCheck = Global.RisemaraCheck = false;
    }

    public void Dispose()
    {
        EvriViaChatManager.Cleanup(true);
        EngineLoop.Reset();
        PlatformFacadeTests.ReloadConfiguration();
    }

    /// <summary>The options' account link popup, its Facebook button tapped.</summary>
    static void LinkFacebook()
    {
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Login_AccountLinkage);
        Tap("Login_AccountLinkage/Grid/Btn_Facebook");
    }

    // S13: the Facebook account, linked to no member, is linked to the guest signed in; a second device's guest linking
    // it gets the linked-account code, stays signed in as itself and is offered the first member's data.
    [Fact]
    public void AccountLink_LinksAFreeFacebookAccount_AndOneLinkedElsewhereShowsTheMappingPopup()
    {
        using (var launching = PlatformTests.StartServer())
        {
            TutorialTests.SignedInThroughRenrelia(launching);
            LocalizationManager.Init();
            using (var game = GameServer.Start(EvriViaConfiguration.port))
            {
                Global.LoginCheck = true;
                string first = EvriViaLoginManager.sNo;
                var firstUser = game.SignUp(first);
                firstUser.Info["nickname"] = "First";
                firstUser.Info["userRank"] = 7;
                LinkFacebook();
                Until(() => Text("Grid/Btn_Facebook/Label") == LocalizationManager.GT_Etc("login_idp_mapped"), "the link");
                Assert.Equal("FACEBOOK", EvriViaLoginManager.loginType);
                PlatformTests.AwaitLoginReport(launching);

                // a second device: its own guest member
                bool signedOut = false, signedIn = false;
                EvriViaLoginManager.RENRELIALogout(true, () => signedOut = true);
                Until(() => signedOut, "the sign-out");
                typeof(OrangeImpl).Assembly.GetType("CaldaNix.Internal.OrangeGameInfo").GetProperty("ClientUuid").SetValue(null, "second-device");
                EvriViaLoginManager.RENRELIALogin("GUEST", (ok, code, msg) => signedIn = ok);
                RENRELIAUtil.PendingJogaWebView.onResult(RENRELIAUtil.RENRELIAJogaResult.RENRELIA_JOGA_AGREED);
                Until(() => signedIn, "the second guest");
                string second = EvriViaLoginManager.sNo;
                Assert.NotEqual(first, second);
                DataManager.instance.UdUserInfo = new UdUser { sNo = second, nickname = "Second", userRank = 2 };
                PlatformTests.AwaitLoginReport(launching);

                LinkFacebook();
                Until(() => Shown("Popup_AccountMapping/Message") != null, "the mapping popup");
                Assert.Contains("(First,Rank7)", Text("Popup_AccountMapping/Message"));
                Assert.Equal(second, EvriViaLoginManager.sNo);
                Assert.Equal(second, RENRELIACore.GetInstance().GetMemberNo().ToString());
                Assert.Equal("GUEST", EvriViaLoginManager.loginType);
            }
        }
    }

    // C7: the debug chat window, as its scene holds it: a change to channel 9 shows 9, and a line said there shows.
    [Fact]
    public void DebugChatWindow_ShowsTheNewChannel_AndTheLinesSaidOnIt()
    {
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        EngineLoop.Step();
        Loom.Initialize();
        using (var chat = ChatServer.Start(EvriViaConfiguration.chatPort))
        {
            EvriViaLoginManager.Init();
            EvriViaLoginManager.RENRELIALogin("GUEST", null);
            DataManager.instance.UdUserInfo = new UdUser { sNo = EvriViaChatManager.sNo, nickname = "Me" };
            bool? connected = null;
            EvriViaChatManager.Init(ok => connected = ok);
            Until(() => connected != null, "the chat connection");
            EvriViaChatManager.Send(EvriViaChatManager.NewSendMessage(Method.LOGIN));
            Until(() => EvriViaChatManager.chatChannelId != null, "the channel");
            var view = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/Chat/Chat_ChattingTest"));
            view.name = "Chat_ChattingTest";
            view.transform.SetParent(GameObject.Find("UI Root").transform, false);
            var output = view.GetComponent<ChattingUI>().lblOutput;

            using (var peer = new StartTests.Peer(chat.Port, "peer"))
            {
                var channel = Shown("Chat_ChattingTest/Input_Channel").GetComponent<UIInput>();
                channel.value = "9";
                channel.Submit();
                Until(() => output.text.Contains("CHANNEL ID : 9"), "the new channel");
                peer.Send(new SendMessage { seq = 2, sNo = "peer", method = Method.CHANGE_CHAT_CHANNEL,
                                            changeChatChannel = new ChangeChatChannel { changeChatChannelId = "9" } });
                peer.Send(new SendMessage { seq = 3, sNo = "peer", method = Method.CHAT_CHANNEL,
                                            chatChannel = new ChatChannel { icon = "i", nickname = "Peer", content = "hi on nine" } });
                Until(() => output.text.Contains("Peer : hi on nine"), "the line");
            }
        }
    }

    // X5: key P in the director test scene plays the camera animation "main" (its third timeline).
    [Fact]
    public void DirectorTest_KeyP_PlaysTheMainCameraAnimation()
    {
        EngineLoop.RegisterScene("EvriViaDirectorTest", () =>
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<EvriViaDirectorCamera>();
            new GameObject("EvriViaDirectorTest").AddComponent<EvriViaDirector>().gameObject.AddComponent<EvriViaDirectorTest>();
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("EvriViaDirectorTest");
        EngineLoop.Run(2);
        var camera = Camera.main.transform;
        Vector3 before = camera.position;

        Input.SetKey(KeyCode.P, true);
        EngineLoop.Step(1f / 30f);
        Input.SetKey(KeyCode.P, false);
        for (int i = 0; i < 30; i++) EngineLoop.Step(1f / 30f);

        Assert.NotEqual(before, camera.position);
    }
}
