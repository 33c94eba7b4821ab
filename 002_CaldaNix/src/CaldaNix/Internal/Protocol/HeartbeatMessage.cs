using CaldaNix.Internal.XDR;
using System;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// The heartbeat message. It uses the shared header, including the timezone field.
    /// </summary>
    class HeartbeatMessage : Message
    {
        public HeartbeatMessage(long transactionID, int gameNo, long memberNo)
        {
            this.TransactionId = transactionID;
            this.GameNo = gameNo;
            this.PlayerMemberNo = memberNo;
        }

        /**
        * @brief Heart-beat을 위한 Request 메시지를 작성한다.
        *
        * @param osType OS 종류
        * @param gameVersion 게임 버전
        * @param sdkVersion SDK 버전
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqHeartbeat(int osType, String gameVersion, String sdkVersion)
        {
            ReqHeartBeat2 req = new ReqHeartBeat2();
            SetReqHeader(ref req.header);
            // OS, game version and SDK version go in as JSON, not as binary fields.
            req.extraDataInfo = JsonSerializer.SerializeJSONBIData(osType, gameVersion, sdkVersion);

            return Serialize(req);
        }
    }
}
