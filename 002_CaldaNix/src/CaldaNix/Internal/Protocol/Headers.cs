/*
 * Defines the header blocks that open every request and answer, plus a heartbeat request built
 * around one. Each class writes its fields in a fixed order through Serializer and reads them back
 * in the same order. The header constructors mark themselves as sub-messages, so XDRMessage writes
 * no ID tag for them when they are saved inside an outer message. ReqHeartBeat2 shows the nesting:
 * its own tag, then the header's fields, then the extra data string.
 */
using System.IO;

using CaldaNix.Internal.XDR.Translator;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Request header, embedded as a sub-message at the start of every request.
    /// </summary>
    public sealed class ReqHeader : XDRMessage
    {
        /// <summary>
        /// Load checks this tag only when the header is read as a top-level message; as a
        /// sub-message it is never written.
        /// </summary>
        public const int nMsgID = 51200001;

        public int verMajor;
        public int verMinor;
        public int verProtocol;
        public int osNo;
        public int gameNo;
        public long transactionId;
        public long memberNo;
        public string authTicket;
        public string reserved;

        public ReqHeader()
        {
            // Without this flag a nested header would write its own tag and shift every field the
            // receiver reads after it.
            SetSubMessageFlag( true );
        }

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            Serializer.SaveInt( stream, this.verMajor );
            Serializer.SaveInt( stream, this.verMinor );
            Serializer.SaveInt( stream, this.verProtocol );
            Serializer.SaveInt( stream, this.osNo );
            Serializer.SaveInt( stream, this.gameNo );
            // The two longs take 8 bytes each and follow five 4-byte ints, so the strings begin at
            // byte 36 of the header.
            Serializer.SaveLong( stream, this.transactionId );
            Serializer.SaveLong( stream, this.memberNo );
            SaveString( stream, this.authTicket );
            SaveString( stream, this.reserved );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            // LoadFields mirrors SaveFields field for field. Changing the order or a type in one
            // without the other breaks every exchange that uses the header.
            this.verMajor = Serializer.LoadInt( stream );
            this.verMinor = Serializer.LoadInt( stream );
            this.verProtocol = Serializer.LoadInt( stream );
            this.osNo = Serializer.LoadInt( stream );
            this.gameNo = Serializer.LoadInt( stream );
            this.transactionId = Serializer.LoadLong( stream );
            this.memberNo = Serializer.LoadLong( stream );
            this.authTicket = LoadString( stream );
            this.reserved = LoadString( stream );
        }
    }

    /// <summary>
    /// Answer header: the request's transaction id and the server status (0 is success).
    /// </summary>
    public sealed class AnsHeader : XDRMessage
    {
        public const int nMsgID = 51200002;

        public long transactionId;
        public int status;

        public AnsHeader()
        {
            SetSubMessageFlag( true );
        }

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            Serializer.SaveLong( stream, this.transactionId );
            Serializer.SaveInt( stream, this.status );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.transactionId = Serializer.LoadLong( stream );
            this.status = Serializer.LoadInt( stream );
        }
    }

    /// <summary>
    /// Heartbeat: the header and the BI data JSON. The client reads no answer to it.
    /// </summary>
    public sealed class ReqHeartBeat2 : XDRMessage
    {
        public const int nMsgID = 51200003;

        public ReqHeader header = new ReqHeader();
        public string extraDataInfo;

        protected override int MsgID { get { return nMsgID; } }

        protected override void SaveFields( BinaryWriter stream )
        {
            // The heartbeat itself is not a sub-message, so it writes its own tag first, and the
            // header after it adds no tag of its own.
            this.header.Save( stream );
            SaveString( stream, this.extraDataInfo );
        }

        protected override void LoadFields( BinaryReader stream )
        {
            this.header.Load( stream );
            this.extraDataInfo = LoadString( stream );
        }
    }
}
