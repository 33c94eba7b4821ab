/*
 * Base of every message here. Save and Load wrap a subclass's SaveFields and LoadFields, writing
 * or checking a tag only for top-level messages, and the string helpers fix UTF-8 as the encoding
 * for all of them.
 */
using System.IO;
using System.Net;

using CaldaNix.Internal.XDR;
using CaldaNix.Internal.XDR.Translator;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Shared frame of the sign-in messages: the ID tag in network order unless the message is a
    /// sub-message, then the fields in the order SaveFields writes them.
    /// </summary>
    public abstract class XDRMessage : IMessage
    {
        /// <summary>
        /// False by default, so a message is top-level unless its constructor or a caller sets the
        /// flag.
        /// </summary>
        private bool bSubMessageFlag;

        protected abstract int MsgID { get; }
        protected abstract void SaveFields( BinaryWriter stream );
        protected abstract void LoadFields( BinaryReader stream );

        public override int GetID()
        {
            return MsgID;
        }

        public override string GetName()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Counts what Save writes, so the two cannot disagree.
        /// </summary>
        public override int GetLength()
        {
            // GetLength runs a full Save into a scratch stream on each call. For example, a
            // ReqHeader with two null strings measures 5 × 4 + 2 × 8 + 4 + 4 = 44 bytes.
            MemoryStream ms = new MemoryStream();
            Save( new BinaryWriter( ms ) );
            return (int)ms.Length;
        }

        public override void Save( BinaryWriter stream )
        {
            if( this.bSubMessageFlag == false )
            {
                // HostToNetworkOrder makes the tag big-endian to match the fields Serializer
                // writes; BinaryWriter alone would write it little-endian.
                stream.Write( IPAddress.HostToNetworkOrder( MsgID ) );
            }
            SaveFields( stream );
        }

        public override void Load( BinaryReader stream )
        {
            if( this.bSubMessageFlag == false )
            {
                int nTag = IPAddress.NetworkToHostOrder( stream.ReadInt32() );
                // A wrong tag throws before any field is read, so a message of another type is
                // never half loaded.
                if( MsgID != nTag )
                    throw new XDRException( GetName() + ".Load() - Invalid message identifier" );
            }
            LoadFields( stream );
        }

        public override void SetSubMessageFlag( bool bSubMessageFlag )
        {
            this.bSubMessageFlag = bSubMessageFlag;
        }

        public override bool GetSubMessageFlag()
        {
            return this.bSubMessageFlag;
        }

        protected static void SaveString( BinaryWriter stream, string value )
        {
            Serializer.SaveString( stream, value, "utf-8" );
        }

        protected static string LoadString( BinaryReader stream )
        {
            return Serializer.LoadString( stream, "utf-8" );
        }
    }
}
