/*
 * Defines the sub-messages that sign-in and sign-out requests and answers embed, along with the
 * shared answer and sign-out shapes. The field layout lives in the abstract bases, and the Neo and
 * Toast subclasses add nothing but their own message ID. When nested, where no tag is written, the
 * two variants therefore produce the same bytes. LogoutReq takes the BI data type as a parameter,
 * which ties each sign-out request to its variant's BI data. LoginAns and LogoutAns set no
 * sub-message flag, so their concrete subclasses are written and read with their tag.
 */
using System.IO;

using CaldaNix.Internal.XDR.Translator;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Device, market and version info sent with every sign-in request (sub-message).
    /// </summary>
    public abstract class LoginReqBiData : XDRMessage
    {
        /// <summary>
        /// Every field here is a string except osNo, the only int, which is written as 4 big-endian
        /// bytes between gameClientVersion and marketCode.
        /// </summary>
        public string clientIP;
        public string countryCode;
        public string gameClientVersion;
        public int osNo;
        public string marketCode;
        public string gameUUID;

        protected LoginReqBiData()
        {
            // The flag is set in the base constructor, so every subclass nests without a tag. The
            // protected constructor means only the subclasses can be created.
            SetSubMessageFlag( true );
        }

        /// <summary>
        /// A null field is written as an empty string by Serializer.SaveString. After a round trip,
        /// null and empty therefore both read back as empty.
        /// </summary>
        protected override void SaveFields( BinaryWriter stream )
        {
            SaveString( stream, this.clientIP );
            SaveString( stream, this.countryCode );
            SaveString( stream, this.gameClientVersion );
            Serializer.SaveInt( stream, this.osNo );
            SaveString( stream, this.marketCode );
            SaveString( stream, this.gameUUID );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.clientIP = LoadString( stream );
            this.countryCode = LoadString( stream );
            this.gameClientVersion = LoadString( stream );
            this.osNo = Serializer.LoadInt( stream );
            this.marketCode = LoadString( stream );
            this.gameUUID = LoadString( stream );
        }
    }

    /// <summary>
    /// Only the ID differs from ToastLoginReqBiData. As a sub-message that ID is never written, so
    /// it only shows in GetID.
    /// </summary>
    public sealed class NeoLoginReqBiData : LoginReqBiData
    {
        public const int nMsgID = 51200011;
        protected override int MsgID { get { return nMsgID; } }
    }

    public sealed class ToastLoginReqBiData : LoginReqBiData
    {
        public const int nMsgID = 51200012;
        protected override int MsgID { get { return nMsgID; } }
    }

    /// <summary>
    /// The OAuth app key, secret and token of a sign-in by token (sub-message).
    /// </summary>
    public abstract class LoginReqOAuthData : XDRMessage
    {
        /// <summary>
        /// Three strings in a fixed order: key, secret, token. Each costs 4 bytes of length plus
        /// its UTF-8 bytes rounded up to a multiple of 4, so an empty one takes 4 bytes.
        /// </summary>
        public string consumerKey;
        public string consumerKeySecret;
        public string token;

        protected LoginReqOAuthData()
        {
            SetSubMessageFlag( true );
        }

        protected override void SaveFields( BinaryWriter stream )
        {
            SaveString( stream, this.consumerKey );
            SaveString( stream, this.consumerKeySecret );
            SaveString( stream, this.token );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.consumerKey = LoadString( stream );
            this.consumerKeySecret = LoadString( stream );
            this.token = LoadString( stream );
        }
    }

    public sealed class NeoLoginReqOAuthData : LoginReqOAuthData
    {
        public const int nMsgID = 51200013;
        protected override int MsgID { get { return nMsgID; } }
    }

    public sealed class ToastLoginReqOAuthData : LoginReqOAuthData
    {
        public const int nMsgID = 51200014;
        protected override int MsgID { get { return nMsgID; } }
    }

    /// <summary>
    /// The social profile sent with a Neo sign-in by token (sub-message).
    /// </summary>
    public sealed class NeoLoginReqOAuthProfile : XDRMessage
    {
        public const int nMsgID = 51200015;

        public string userID;
        public string nickname;
        public string profileImageURL;

        public NeoLoginReqOAuthProfile()
        {
            SetSubMessageFlag( true );
        }

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            SaveString( stream, this.userID );
            SaveString( stream, this.nickname );
            SaveString( stream, this.profileImageURL );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.userID = LoadString( stream );
            this.nickname = LoadString( stream );
            this.profileImageURL = LoadString( stream );
        }
    }

    /// <summary>
    /// The member a sign-in answer names (sub-message).
    /// </summary>
    public sealed class LoginAnsMemberData : XDRMessage
    {
        public const int nMsgID = 51200016;

        /// <summary>
        /// The long member number is written as its high 4 bytes and then its low 4 bytes, and the
        /// three strings follow it.
        /// </summary>
        public long memberNo;
        public string nickname;
        public string photoURL;
        public string thumbnailURL;

        public LoginAnsMemberData()
        {
            SetSubMessageFlag( true );
        }

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            Serializer.SaveLong( stream, this.memberNo );
            SaveString( stream, this.nickname );
            SaveString( stream, this.photoURL );
            SaveString( stream, this.thumbnailURL );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.memberNo = Serializer.LoadLong( stream );
            this.nickname = LoadString( stream );
            this.photoURL = LoadString( stream );
            this.thumbnailURL = LoadString( stream );
        }
    }

    /// <summary>
    /// A sign-in answer: header, member and the session token.
    /// </summary>
    public abstract class LoginAns : XDRMessage
    {
        /// <summary>
        /// These fields are created up front so Load can fill them in place. The nested header and
        /// member data carry no tags, so an answer's bytes are its own tag, the header's 12 bytes,
        /// the member data, then the token.
        /// </summary>
        public AnsHeader header = new AnsHeader();
        public LoginAnsMemberData memberData = new LoginAnsMemberData();
        public string token;

        protected override void SaveFields( BinaryWriter stream )
        {
            this.header.Save( stream );
            this.memberData.Save( stream );
            SaveString( stream, this.token );
        }

        /// <summary>
        /// LoadFields reads the member data and token whatever header.status holds. Even a failed
        /// answer must carry all of them, or the read runs past the end of the stream and
        /// Serializer throws.
        /// </summary>
        protected override void LoadFields( BinaryReader stream )
        {
            this.header.Load( stream );
            this.memberData.Load( stream );
            this.token = LoadString( stream );
        }
    }

    /// <summary>
    /// A sign-out answer: the header alone.
    /// </summary>
    public abstract class LogoutAns : XDRMessage
    {
        /// <summary>
        /// This class has no MsgID of its own; each concrete subclass supplies one, so the same
        /// fields serve both sign-outs.
        /// </summary>
        public AnsHeader header = new AnsHeader();

        protected override void SaveFields( BinaryWriter stream )
        {
            this.header.Save( stream );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.header.Load( stream );
        }
    }

    /// <summary>
    /// A sign-out request: header, BI data, domain, client id and the session token.
    /// </summary>
    public abstract class LogoutReq<TBiData> : XDRMessage where TBiData : LoginReqBiData, new()
    {
        public ReqHeader header = new ReqHeader();
        /// <summary>
        /// The new() constraint lets this initializer build the BI data, so it is not null when the
        /// message is created.
        /// </summary>
        public TBiData biData = new TBiData();
        public string serviceDomain;
        public string clientID;
        public string token;

        protected override void SaveFields( BinaryWriter stream )
        {
            this.header.Save( stream );
            this.biData.Save( stream );
            SaveString( stream, this.serviceDomain );
            SaveString( stream, this.clientID );
            SaveString( stream, this.token );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.header.Load( stream );
            this.biData.Load( stream );
            this.serviceDomain = LoadString( stream );
            this.clientID = LoadString( stream );
            this.token = LoadString( stream );
        }
    }
}
