/*
 * Encodes the launching-info request under its own message ID. It writes an ID tag unless the
 * message is marked as a sub-message, then the transaction ID, the request text and a reserved
 * string, with both strings in UTF-8 through Serializer. The field order in GetLength, Save and
 * Load is the wire layout and must stay identical in all three.
 */
using System.IO;
using System.Net;

using CaldaNix.Internal.XDR;
using CaldaNix.Internal.XDR.Translator;

namespace CaldaNix.Internal.Protocol
{
    public sealed class ReqGetLaunchingInfo : IMessage
    {
        //=====================================================
        // Public Constants
        //=====================================================
        public const int nMsgID = 77296762;
        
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
        public string reqInfo;
        public string reserved;

        //=====================================================
        // Constructor
        //=====================================================
        public ReqGetLaunchingInfo()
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
            return "ReqGetLaunchingInfo";
        }

        /// <summary>
        /// Returns the byte count Save will produce by summing Serializer's length for each piece.
        /// The tag's length is added only when the flag is false, mirroring Save.
        /// </summary>
        public override int GetLength()
        {
            int nBufferLen = 0;

            if( this.bSubMessageFlag == false )
            {
                nBufferLen += Serializer.GetIntLength( ReqGetLaunchingInfo.nMsgID );
            }
			nBufferLen += Serializer.GetLongLength( this.transactionId );

			nBufferLen += Serializer.GetStringLength( this.reqInfo, "utf-8" );

			nBufferLen += Serializer.GetStringLength( this.reserved, "utf-8" );

            return nBufferLen;
        }

        public override void Save( BinaryWriter stream )
        {
            if( this.bSubMessageFlag == false )
            {
                // HostToNetworkOrder makes the int ID big-endian whatever the machine's byte
                // order, matching the NetworkToHostOrder call in Load.
                stream.Write( IPAddress.HostToNetworkOrder( ReqGetLaunchingInfo.nMsgID ) );
            }
            Serializer.SaveLong( stream, this.transactionId );
            Serializer.SaveString( stream, this.reqInfo, "utf-8" );
            Serializer.SaveString( stream, this.reserved, "utf-8" );
        }

        public override void Load( BinaryReader stream )
        {
            if( this.bSubMessageFlag == false )
            {
                // ReadInt32 reads four bytes, and the value is swapped back to host order before
                // it is compared with nMsgID. Any other tag aborts the load with XDRException
                // after those bytes are consumed, before any field is assigned.
                int nTag = IPAddress.NetworkToHostOrder( stream.ReadInt32() );
    	        if( ReqGetLaunchingInfo.nMsgID != nTag )
    		        throw new XDRException( "ReqGetLaunchingInfo.Load() - Invalid message identifier" );
            }
            this.transactionId = Serializer.LoadLong( stream );
            this.reqInfo = Serializer.LoadString( stream, "utf-8" );
            this.reserved = Serializer.LoadString( stream, "utf-8" );
        }

    //=====================================================
    // Setter and Getter of message variables
    //=====================================================
        public override void SetSubMessageFlag( bool bSubMessageFlag )
        {
            // One flag controls the tag in both directions. Set it before calling GetLength, Save
            // or Load, since each method checks it at call time.
            this.bSubMessageFlag = bSubMessageFlag;
        }

        public override bool GetSubMessageFlag()
        {
            return this.bSubMessageFlag;
        }
    }
}
