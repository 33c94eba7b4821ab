/*
 * Defines the top-level sign-in and sign-out messages for the Neo and Toast variants. LoginReq
 * writes the fields every sign-in starts with. Each concrete request calls base.SaveFields or
 * base.LoadFields first and then appends its own fields, so the shared prefix always comes right
 * after the tag. Answers and sign-outs reuse the LoginAns, LogoutReq and LogoutAns shapes and add
 * only their message IDs.
 */
using System.IO;

using CaldaNix.Internal.XDR.Translator;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Fields every sign-in request starts with; each request adds its own after them.
    /// </summary>
    public abstract class LoginReq<TBiData> : XDRMessage where TBiData : LoginReqBiData, new()
    {
        /// <summary>
        /// These are created with the message, so Save doesn't meet a null here. A replacement
        /// built with new keeps the sub-message flag, because the constructors set it.
        /// </summary>
        public ReqHeader header = new ReqHeader();
        public TBiData biData = new TBiData();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;

        protected override void SaveFields( BinaryWriter stream )
        {
            this.header.Save( stream );
            this.biData.Save( stream );
            SaveString( stream, this.serviceDomain );
            SaveString( stream, this.clientID );
            // With serviceDomain, clientID and endpoint empty, these four fields after the header
            // and BI data take 4 + 4 + 4 + 4 = 16 bytes.
            Serializer.SaveInt( stream, this.gameNo );
            SaveString( stream, this.endpoint );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.header.Load( stream );
            this.biData.Load( stream );
            this.serviceDomain = LoadString( stream );
            this.clientID = LoadString( stream );
            this.gameNo = Serializer.LoadInt( stream );
            this.endpoint = LoadString( stream );
        }
    }

    public sealed class ReqNeoGuestLogin : LoginReq<NeoLoginReqBiData>
    {
        public const int nMsgID = 51200101;
        public string clientUUID;

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            // Base fields come first. Moving this call after the message's own fields would put
            // clientUUID where the receiver expects the header.
            base.SaveFields( stream );
            SaveString( stream, this.clientUUID );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            base.LoadFields( stream );
            this.clientUUID = LoadString( stream );
        }
    }

    /// <summary>
    /// All sign-in answers share the LoginAns layout, and only the tag that Load checks tells them
    /// apart. Reading a Toast answer with AnsNeoGuestLogin therefore throws an XDRException.
    /// </summary>
    public sealed class AnsNeoGuestLogin : LoginAns
    {
        public const int nMsgID = 51200102;
        protected override int MsgID { get { return nMsgID; } }
    }

    public sealed class ReqNeoLoginByOAuth : LoginReq<NeoLoginReqBiData>
    {
        public const int nMsgID = 51200103;
        public NeoLoginReqOAuthData oAuthData = new NeoLoginReqOAuthData();
        public NeoLoginReqOAuthProfile oAuthProfile = new NeoLoginReqOAuthProfile();
        public string oAuthProvider;

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            // After the prefix come the OAuth data, then the profile, then the provider name. The
            // two nested blocks write no tags.
            base.SaveFields( stream );
            this.oAuthData.Save( stream );
            this.oAuthProfile.Save( stream );
            SaveString( stream, this.oAuthProvider );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            base.LoadFields( stream );
            this.oAuthData.Load( stream );
            this.oAuthProfile.Load( stream );
            this.oAuthProvider = LoadString( stream );
        }
    }

    public sealed class AnsNeoLoginByOAuth : LoginAns
    {
        public const int nMsgID = 51200104;
        protected override int MsgID { get { return nMsgID; } }
    }

    /// <summary>
    /// A sign-out builds on LogoutReq rather than LoginReq, so it has no gameNo or endpoint and
    /// carries the session token right after clientID.
    /// </summary>
    public sealed class ReqNeoLogout : LogoutReq<NeoLoginReqBiData>
    {
        public const int nMsgID = 51200105;
        protected override int MsgID { get { return nMsgID; } }
    }

    public sealed class AnsNeoLogout : LogoutAns
    {
        public const int nMsgID = 51200106;
        protected override int MsgID { get { return nMsgID; } }
    }

    /// <summary>
    /// Unlike the Neo guest sign-in, this one sends oAuthProvider before clientUUID, so the two
    /// guest requests differ in layout, not only in tag.
    /// </summary>
    public sealed class ReqToastGuestLogin : LoginReq<ToastLoginReqBiData>
    {
        public const int nMsgID = 51200201;
        public string oAuthProvider;
        public string clientUUID;

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            base.SaveFields( stream );
            SaveString( stream, this.oAuthProvider );
            SaveString( stream, this.clientUUID );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            base.LoadFields( stream );
            this.oAuthProvider = LoadString( stream );
            this.clientUUID = LoadString( stream );
        }
    }

    public sealed class AnsToastGuestLogin : LoginAns
    {
        public const int nMsgID = 51200202;
        protected override int MsgID { get { return nMsgID; } }
    }

    /// <summary>
    /// Unlike ReqNeoLoginByOAuth, this request has no profile block. Its Toast OAuth data writes
    /// the same three strings as the Neo one.
    /// </summary>
    public sealed class ReqToastLoginByOAuth : LoginReq<ToastLoginReqBiData>
    {
        public const int nMsgID = 51200203;
        public ToastLoginReqOAuthData oAuthData = new ToastLoginReqOAuthData();
        public string oAuthProvider;

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            base.SaveFields( stream );
            this.oAuthData.Save( stream );
            SaveString( stream, this.oAuthProvider );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            base.LoadFields( stream );
            this.oAuthData.Load( stream );
            this.oAuthProvider = LoadString( stream );
        }
    }

    public sealed class AnsToastLoginByOAuth : LoginAns
    {
        public const int nMsgID = 51200204;
        protected override int MsgID { get { return nMsgID; } }
    }

    public sealed class ReqToastLogout : LogoutReq<ToastLoginReqBiData>
    {
        public const int nMsgID = 51200205;
        protected override int MsgID { get { return nMsgID; } }
    }

    public sealed class AnsToastLogout : LogoutAns
    {
        public const int nMsgID = 51200206;
        protected override int MsgID { get { return nMsgID; } }
    }
}
