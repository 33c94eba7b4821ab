/*
 * Base for protocol messages. Subclasses set the transaction id, game number and member number. It
 * then fills the common request header, turns messages into bytes and back, and checks the answer
 * header against the request.
 */
using CaldaNix.Internal.XDR;
using System;
using System.IO;

namespace CaldaNix.Internal.Protocol
{
    class Message
    {
        /// <summary>
        /// Never assigned, so it stays 0. Any answer status other than 0 counts as a failure.
        /// </summary>
        protected readonly int RESULT_SUCCESS_SERVER_RESPONSE;
        protected long TransactionId { get; set; }
        protected int GameNo { get; set; }
        protected long PlayerMemberNo { get; set; }

        protected Message() { }

        /// <summary>
        /// Formats the local offset at the current time. For example, +9h gives "09:00:00" and then
        /// "UTC+09:00". -5h gives "-05:00:00", whose three-character hour part is kept, giving
        /// "UTC-05:00". Anything unexpected falls back to "UTC+00:00".
        /// </summary>
        private String GetUTCOffset()
        {
            TimeZone zone = TimeZone.CurrentTimeZone;
            TimeSpan offset = zone.GetUtcOffset(DateTime.Now);
            string[] utcOffset = offset.ToString().Split(new char[]{':'});
            String timeHour = "+00";
            String timeMinute = "00";
            if(utcOffset.Length > 2)
            {
                if (utcOffset[0].Length == 2)
                {
                    timeHour = "+" + utcOffset[0];
                }
                else if (utcOffset[0].Length == 3)
                {
                    timeHour = utcOffset[0];
                }

                if (utcOffset[1].Length == 2)
                {
                    timeMinute = utcOffset[1];
                }
            }
            return String.Format("UTC{0}:{1}", timeHour, timeMinute);
        }

        private String GetTimeZoneJSONFormat()
        {
            return "{\"timezone\":\"" + GetUTCOffset() + "\"}";
        }

        /// <summary>
        /// authTicket is always sent empty. reserved carries JSON such as {"timezone":"UTC+09:00"}.
        /// </summary>
        protected void SetReqHeader(ref ReqHeader req)
        {
            req.verMajor = 1;
            req.verMinor = 3;
            req.verProtocol = 2;
            req.osNo = (int)OrangeGameInfo.Platform;
            req.gameNo = GameNo;
            req.transactionId = TransactionId;
            req.memberNo = PlayerMemberNo;
            req.authTicket = "";
            req.reserved = GetTimeZoneJSONFormat();
        }

        /// <summary>
        /// The transaction id is checked first, so a mismatched answer gives code 5 whatever its
        /// status. A bad status gives code 4, with the server status passed as the third value.
        /// </summary>
        protected OrangeResult CheckServerResponse(AnsHeader ans)
        {
            if (TransactionId != ans.transactionId)
            {
                OrangeLog.Debug(String.Format("The transaction ID is different. Req ID :{0}, Ans ID :{1}",TransactionId, ans.transactionId));
                return new OrangeResult(5, null, 0);
            }

            if (ans.status != RESULT_SUCCESS_SERVER_RESPONSE)
            {
                OrangeLog.Debug(String.Format("Server response failure. Server error code : {0}", ans.status));
                return new OrangeResult(4, null, ans.status);
            }

            return new OrangeResult(0, null, 0);
        }

        protected byte[] Serialize(IMessage req)
        {
            MemoryStream sendMs = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(sendMs);

            req.Save(bw);
            // Flush comes before ToArray, so bytes held in the writer are included.
            bw.Flush();
            return sendMs.ToArray();
        }

        /// <summary>
        /// Reads from offset 0 of the whole response array. T must have a public parameterless
        /// constructor.
        /// </summary>
        protected T Deserialize<T>(byte[] response) where T : IMessage, new()
        {
            T ans = new T();
            MemoryStream recvMs = new MemoryStream(response, 0, response.Length);
            BinaryReader br = new BinaryReader(recvMs);

            ans.Load(br);

            return ans;
        }
    }
}
