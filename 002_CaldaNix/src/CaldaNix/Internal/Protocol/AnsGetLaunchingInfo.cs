/*
 * Carries the launching-info answer as a binary message: an optional message ID tag, then a
 * transaction ID, the answer text and a reserved string. Serializer encodes every field, and both
 * strings use UTF-8. GetLength, Save and Load walk the same fields in the same order, so any field
 * change must be made in all three.
 */
using System.IO;
using System.Net;

using CaldaNix.Internal.XDR;
using CaldaNix.Internal.XDR.Translator;

namespace CaldaNix.Internal.Protocol
{
    public sealed class AnsGetLaunchingInfo : IMessage
    {
        //=====================================================
        // Public Constants
        //=====================================================
        public const int nMsgID = 38484538;
        
        //=====================================================
        // Attributes
        //=====================================================
    	// Private member attributes
    	//=====================================================
        private bool bSubMessageFlag;

        //=====================================================
        // Public Variable
        //=====================================================
        public long transactionId;
        public string ansInfo;
        public string reserved;

        //=====================================================
        // Constructor
        //=====================================================
        public AnsGetLaunchingInfo()
        {
            this.bSubMessageFlag = false;
        }

        //=====================================================
        // Public Methods
        //=====================================================
        public override int GetID()
        {
            return nMsgID;
        }

        public override string GetName()
        {
            return "AnsGetLaunchingInfo";
        }

        /// <summary>
        /// Adds up the encoded size of exactly the pieces Save writes. The ID tag is counted only
        /// when the sub-message flag is false, so the total follows the flag.
        /// </summary>
        public override int GetLength()
        {
            int nBufferLen = 0;

            if( this.bSubMessageFlag == false )
            {
                nBufferLen += Serializer.GetIntLength( AnsGetLaunchingInfo.nMsgID );
            }
			nBufferLen += Serializer.GetLongLength( this.transactionId );

			nBufferLen += Serializer.GetStringLength( this.ansInfo, "utf-8" );

			nBufferLen += Serializer.GetStringLength( this.reserved, "utf-8" );

            return nBufferLen;
        }

        public override void Save( BinaryWriter stream )
        {
            if( this.bSubMessageFlag == false )
            {
                // The ID is converted to network byte order, so it is written big-endian whatever
                // the host's byte order. Load reverses this with NetworkToHostOrder.
                stream.Write( IPAddress.HostToNetworkOrder( AnsGetLaunchingInfo.nMsgID ) );
            }
            Serializer.SaveLong( stream, this.transactionId );
            Serializer.SaveString( stream, this.ansInfo, "utf-8" );
            Serializer.SaveString( stream, this.reserved, "utf-8" );
        }

        public override void Load( BinaryReader stream )
        {
            if( this.bSubMessageFlag == false )
            {
                // The four tag bytes are consumed before the check. On a mismatch the stream has
                // already moved past them when XDRException is thrown.
                int nTag = IPAddress.NetworkToHostOrder( stream.ReadInt32() );
    	        if( AnsGetLaunchingInfo.nMsgID != nTag )
    		        throw new XDRException( "AnsGetLaunchingInfo.Load() - Invalid message identifier" );
            }
            this.transactionId = Serializer.LoadLong( stream );
            this.ansInfo = Serializer.LoadString( stream, "utf-8" );
            this.reserved = Serializer.LoadString( stream, "utf-8" );
        }

    //=====================================================
    // Setter and Getter of message variables
    //=====================================================
        public override void SetSubMessageFlag( bool bSubMessageFlag )
        {
            // When true, the ID tag is neither written nor expected. The writer and the reader of
            // one message must therefore use the same setting, or every field will be read at the
            // wrong offset.
            this.bSubMessageFlag = bSubMessageFlag;
        }

        public override bool GetSubMessageFlag()
        {
            return this.bSubMessageFlag;
        }
    }
}
