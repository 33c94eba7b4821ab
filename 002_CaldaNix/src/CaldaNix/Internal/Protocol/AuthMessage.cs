using CaldaNix.Internal.XDR;
using System;

namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Builds and checks the sign-in and sign-out messages. The transaction id given here must
    /// equal the callback handle, so answers can be matched.
    /// </summary>
    class AuthMessage : Message
    {
        public AuthMessage(long transactionID, int gameNo, long memberNo)
        {
            this.TransactionId = transactionID;
            this.GameNo = gameNo;
            this.PlayerMemberNo = memberNo;
        }

        /// <summary>
        /// The runtime type decides which fields are set. Any type other than the two OAuth data
        /// classes is left unchanged.
        /// </summary>
        private void SetOAuthData<T>(ref T oauthData, String appId, String appSecret, String token)
        {
            if(oauthData.GetType() == typeof(NeoLoginReqOAuthData)){
                NeoLoginReqOAuthData reqData = oauthData as NeoLoginReqOAuthData;
                reqData.consumerKey = appId;
                reqData.consumerKeySecret = appSecret;
                reqData.token = token;
            }
            else if(oauthData.GetType() == typeof(ToastLoginReqOAuthData)){
                ToastLoginReqOAuthData reqData = oauthData as ToastLoginReqOAuthData;
                reqData.consumerKey = appId;
                reqData.consumerKeySecret = appSecret;
                reqData.token = token;
            }
        }

        /// <summary>
        /// Copies device, market and version info into either BI data class. Other types are left
        /// unchanged.
        /// </summary>
        private void SetBiData<T>(ref T biData)
        {
            if(biData.GetType() == typeof(NeoLoginReqBiData)){
                NeoLoginReqBiData reqData = biData as NeoLoginReqBiData;
                reqData.clientIP = OrangeGameInfo.LocalIpAddress;
                reqData.countryCode = OrangeGameInfo.CountryCode;
                reqData.gameClientVersion = OrangeGameInfo.GameVersion;
                reqData.osNo = (int)OrangeGameInfo.Platform;
                reqData.marketCode = OrangeGameInfo.MarketCode;
                reqData.gameUUID = OrangeGameInfo.ClientUuid;
            }
            else if(biData.GetType() == typeof(ToastLoginReqBiData))
            {
                ToastLoginReqBiData reqData = biData as ToastLoginReqBiData;
                reqData.clientIP = OrangeGameInfo.LocalIpAddress;
                reqData.countryCode = OrangeGameInfo.CountryCode;
                reqData.gameClientVersion = OrangeGameInfo.GameVersion;
                reqData.osNo = (int)OrangeGameInfo.Platform;
                reqData.marketCode = OrangeGameInfo.MarketCode;
                reqData.gameUUID = OrangeGameInfo.ClientUuid;
            }
        }

        /**
        * @brief 무료 회원 로그인을 위한 Request 메시지를 작성한다. (Neo-Guest)
        * 
        * @param serviceDomain 서비스 도메인
        * @param clientId 그리드 발급 클라이언트 아이디
        * @param clientUuid 클라이언트 구분자 (Device 고유값)
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqNeoGuestLogin(String serviceDomain, String clientId, String clientUuid)
        {
            ReqNeoGuestLogin req = new ReqNeoGuestLogin();
            SetReqHeader(ref req.header);
            SetBiData<NeoLoginReqBiData>(ref req.biData);
            req.serviceDomain = serviceDomain;
            req.clientID = clientId;
            req.gameNo = GameNo;
            req.endpoint = "client";
            req.clientUUID = clientUuid;

            return Serialize(req);
        }

        /**
        * @brief 무료 회원 로그인을 위한 Request에 대한 Response를 분석한다. (Neo-Guest)
        * 
        * @param resBytes 서버로부터 받은 데이터
        * @param memberNo 회원 번호
        * @param nickname 닉네임
        * @param photoURL 포토 URL
        * @param thumbnailURL 썸네일 URL
        * @param token 인증 토큰
        * 
        * @return 확인의 결과(success, fail)
        */
        public OrangeResult CheckAnsNeoGuestLogin(byte[] resBytes, ref long memberNo, ref String nickname, ref String photoURL, ref String thumbnailURL, ref String token)
        {
            AnsNeoGuestLogin ans = Deserialize<AnsNeoGuestLogin>(resBytes);
            // The out values are written only after the transaction and status checks pass, so on
            // failure the caller keeps its defaults.
            OrangeResult ret = CheckServerResponse(ans.header);
            if (ret.IsSuccess())
            {
                token = ans.token;
                memberNo = ans.memberData.memberNo;
                nickname = ans.memberData.nickname;
                photoURL = ans.memberData.photoURL;
                thumbnailURL = ans.memberData.thumbnailURL;
            }
            return ret;
        }

        /**
        * @brief 토스트 무료 회원 로그인을 위한 Request 메시지를 작성한다. (Toast-Guest)
        * 
        * @param serviceDomain 서비스 도메인
        * @param clientId 그리드 발급 클라이언트 아이디
        * @param oAuthProvider OAuth 업체 코드
        * @param clientUuid 클라이언트 구분자 (Device 고유값)
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqToastGuestLogin(String serviceDomain, String clientId, String oAuthProvider, String clientUuid)
        {
            ReqToastGuestLogin req = new ReqToastGuestLogin();
            SetReqHeader(ref req.header);
            SetBiData<ToastLoginReqBiData>(ref req.biData);
            req.serviceDomain = serviceDomain;
            req.clientID = clientId;
            req.gameNo = GameNo;
            req.endpoint = "client";
            req.oAuthProvider = oAuthProvider;
            req.clientUUID = clientUuid;

            return Serialize(req);
        }

        /**
        * @brief 토스트 무료 회원 로그인을 위한 Request에 대한 Response를 분석한다. (Toast-Guest)
        * 
        * @param resBytes 서버로부터 받은 데이터
        * @param memberNo 회원 번호
        * @param nickname 닉네임
        * @param photoURL 포토 URL
        * @param thumbnailURL 썸네일 URL
        * @param token 인증 토큰
        * 
        * @return 확인의 결과(success, fail)
        */
        public OrangeResult CheckAnsToastGuestLogin(byte[] resBytes, ref long memberNo, ref String nickname, ref String photoURL, ref String thumbnailURL, ref String token)
        {
            AnsToastGuestLogin ans = Deserialize<AnsToastGuestLogin>(resBytes);
            OrangeResult ret = CheckServerResponse(ans.header);
            if (ret.IsSuccess())
            {
                token = ans.token;
                memberNo = ans.memberData.memberNo;
                nickname = ans.memberData.nickname;
                photoURL = ans.memberData.photoURL;
                thumbnailURL = ans.memberData.thumbnailURL;
            }
            return ret;
        }

        /**
        * @brief OAuth를 이용한 Request 메시지를 작성한다. (Neo-Login)
        * 
        * @param appId 페이스북 등 OAuth 연동을 하기 위해서 해당 업체에서 발급한 클라이언트 아이디
        * @param appSecret 페이스북 등 OAuth 연동을 하기 위해서 해당 업체에서 발급한 클라이언트 비밀번호
        * @param oAuthAccessToken OAuth 연동 인증 토큰
        * @param serviceDomain 서비스 도메인
        * @param clientId 그리드 발급 클라이언트 아이디
        * @param oAuthProvider OAuth 업체 코드
        * @param socialUserId SNS 회원번호
        * @param socialNickname SNS에서의 nickName
        * @param socialPhotoURL SNS에서의 프로필 이미지 URL
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqNeoLogin(String appId, String appSecret, String oAuthAccessToken, String serviceDomain, String clientId, String oAuthProvider, String socialUserId, String socialNickname, String socialPhotoURL)
        {
            ReqNeoLoginByOAuth req = new ReqNeoLoginByOAuth();
            SetReqHeader(ref req.header);
            // The OAuth data is filled before serializing. Order among these assignments does not
            // matter, but all must come before Serialize.
            SetOAuthData<NeoLoginReqOAuthData>(ref req.oAuthData, appId, appSecret, oAuthAccessToken);
            SetBiData<NeoLoginReqBiData>(ref req.biData);
            req.serviceDomain = serviceDomain;
            req.clientID = clientId;
            req.gameNo = GameNo;
            req.endpoint = "client";
            req.oAuthProvider = oAuthProvider;
            // oAuthProfile is assumed to already exist once req is constructed. The social profile
            // values come from PlayerInfo at call time.
            req.oAuthProfile.userID = socialUserId;
            req.oAuthProfile.nickname = socialNickname;
            req.oAuthProfile.profileImageURL = socialPhotoURL;

            return Serialize(req);
        }

        /**
        * @brief OAuth를 이용한 로그인에 대한 응답을 분석한다. (Neo-Login)
        * 
        * @param resBytes 서버로부터 받은 데이터
        * @param memberNo 회원번호 
        * @param nickname 닉네임
        * @param photoURL 포토 URL
        * @param thumbnailURL 썸네일 URL
        * @param token 인증 토큰
        * 
        * @return 확인의 결과(success, fail)
        */
        public OrangeResult CheckAnsNeoLogin(byte[] resBytes, ref long memberNo, ref String nickname, ref String photoURL, ref String thumbnailURL, ref String token)
        {
            AnsNeoLoginByOAuth ans = Deserialize<AnsNeoLoginByOAuth>(resBytes);
            OrangeResult ret = CheckServerResponse(ans.header);
            if (ret.IsSuccess())
            {
                token = ans.token;
                memberNo = ans.memberData.memberNo;
                nickname = ans.memberData.nickname;
                photoURL = ans.memberData.photoURL;
                thumbnailURL = ans.memberData.thumbnailURL;
            }
            return ret;
        }

        /**
        * @brief OAuth를 이용한 Request 메시지를 작성한다. (Toast-Login)
        * OAuth를 이용한 후에 받은 token을 이용하여 토스트에서 로그인을 하는 것.
        * 
        * @param appId 페이스북 등 OAuth 연동을 하기 위해서 해당 업체에서 발급한 클라이언트 아이디
        * @param appSecret 페이스북 등 OAuth 연동을 하기 위해서 해당 업체에서 발급한 클라이언트 비밀번호
        * @param oAuthAccessToken OAuth 연동 인증 토큰
        * @param serviceDomain 서비스 도메인
        * @param clientId 그리드 발급 클라이언트 아이디
        * @param oAuthProvider OAuth 업체 코드
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqToastLogin(String appId, String appSecret, String oAuthAccessToken, String serviceDomain, String clientId, String oAuthProvider)
        {
            ReqToastLoginByOAuth req = new ReqToastLoginByOAuth();
            SetReqHeader(ref req.header);
            SetOAuthData<ToastLoginReqOAuthData>(ref req.oAuthData, appId, appSecret, oAuthAccessToken);
            SetBiData<ToastLoginReqBiData>(ref req.biData);
            req.serviceDomain = serviceDomain;
            req.clientID = clientId;
            req.gameNo = GameNo;
            req.endpoint = "client";
            req.oAuthProvider = oAuthProvider;

            return Serialize(req);
        }

        /**
        * @brief OAuth를 이용한 로그인에 대한 응답을 분석한다. (Toast-Login)
        * 
        * @param resBytes 서버로부터 받은 데이터
        * @param memberNo 회원번호 
        * @param nickname 닉네임
        * @param photoURL 포토 URL
        * @param thumbnailURL 썸네일 URL
        * @param token 인증 토큰
        * 
        * @return 확인의 결과(success, fail)
        */
        public OrangeResult CheckAnsToastLogin(byte[] resBytes, ref long memberNo, ref String nickname, ref String photoURL, ref String thumbnailURL, ref String token)
        {
            AnsToastLoginByOAuth ans = Deserialize<AnsToastLoginByOAuth>(resBytes);
            OrangeResult ret = CheckServerResponse(ans.header);
            if (ret.IsSuccess())
            {
                token = ans.token;
                memberNo = ans.memberData.memberNo;
                nickname = ans.memberData.nickname;
                photoURL = ans.memberData.photoURL;
                thumbnailURL = ans.memberData.thumbnailURL;
            }
            return ret;
        }

        /**
        * @brief 로그아웃을 위한 Request 메시지를 작성한다. (Neo-Login)
        * 
        * @param serviceDomain 서비스 도메인
        * @param clientId 그리드 발급 클라이언트 아이디
        * @param token Orange에서 로그인을 할 때, 내려 준 토큰값
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqNeoLogout(String serviceDomain, String clientId, String token)
        {
            ReqNeoLogout req = new ReqNeoLogout();
            SetReqHeader(ref req.header);
            SetBiData<NeoLoginReqBiData> (ref req.biData);
            req.serviceDomain = serviceDomain;
            req.clientID = clientId;
            // The token is the one stored at sign-in. Signing out with no session sends whatever
            // value is stored.
            req.token = token;
            return Serialize(req);
        }

        /**
        * @brief 로그아웃을 위한 Request 에 대한 Response 를 분석한다. (Neo-Login)
        * 
        * @param resBytes 서버로부터 받은 데이터
        * 
        * @return 확인의 결과(success, fail)
        */
        public OrangeResult CheckAnsNeoLogout(byte[] resBytes)
        {
            AnsNeoLogout ans = Deserialize<AnsNeoLogout>(resBytes);
            OrangeResult ret = CheckServerResponse(ans.header);
            return ret;
        }

        /**
        * @brief 로그아웃을 위한 Request 메시지를 작성한다. (Toast-Login)
        * 
        * @param serviceDomain 서비스 도메인
        * @param clientId 그리드 발급 클라이언트 아이디
        * @param token Orange에서 로그인을 할 때, 내려 준 토큰값
        * 
        * @return Request 메시지(XDR)
        */
        public byte[] MakeReqToastLogout(String serviceDomain, String clientId, String token)
        {
            ReqToastLogout req = new ReqToastLogout();
            SetReqHeader(ref req.header);
            SetBiData<ToastLoginReqBiData>(ref req.biData);
            req.serviceDomain = serviceDomain;
            req.clientID = clientId;
            req.token = token;
            return Serialize(req);
        }

        /**
        * @brief 로그아웃을 위한 Request 에 대한 Response 를 분석한다. (Toast-Login)
        * 
        * @param resBytes 서버로부터 받은 데이터
        * 
        * @return 확인의 결과(success, fail)
        */
        public OrangeResult CheckAnsToastLogout(byte[] resBytes)
        {
            AnsToastLogout ans = Deserialize<AnsToastLogout>(resBytes);
            OrangeResult ret = CheckServerResponse(ans.header);
            return ret;
        }
    }
}
