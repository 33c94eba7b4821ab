using System;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Builds the launching-information request and checks its answer. The answer has no status
    /// field, so only the transaction id is checked.
    /// </summary>
    class LaunchingMessage : Message
    {
        public LaunchingMessage(long transactionID, int gameNo, long memberNo)
        {
            this.TransactionId = transactionID;
            this.GameNo = gameNo;
            this.PlayerMemberNo = memberNo;
        }

        public byte[] MakeReqGetLaunchingInfo(String reqInfo)
        {
            ReqGetLaunchingInfo req = new ReqGetLaunchingInfo();
            req.transactionId = TransactionId;
            req.reqInfo = reqInfo;
            req.reserved = "";
            return Serialize(req);
        }

        public OrangeResult CheckAnsGetLaunchingInfo(byte[] resBytes, ref String ansInfo)
        {
            AnsGetLaunchingInfo ans = Deserialize<AnsGetLaunchingInfo>(resBytes);
            if (TransactionId != ans.transactionId)
            {
                return new OrangeResult(5, null, 0);
            }
            ansInfo = ans.ansInfo;
            return new OrangeResult(0, null, 0);
        }
    }
}
