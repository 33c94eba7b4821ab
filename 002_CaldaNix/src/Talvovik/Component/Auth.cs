/*
 * Public sign-in component. It routes Login, LoginWithAccessToken, TestLogin and Logout to the
 * AuthImpl entry points, which answer through the OrangeDelegate callback.
 */
using CaldaNix.Internal;
using CaldaNix.Internal.Network;
using CaldaNix.Internal.Protocol;
using Talvovik;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Talvovik.Component
{
    internal class Auth : AuthImpl, IAuth
    {
        public void Login(LoginType loginType, IDictionary<String, String> datas, OrangeDelegate callback)
        {
            // Only FACEBOOK and GUEST start a request. Any other type makes no request.
            switch (loginType)
            {
                case LoginType.FACEBOOK:
                    {
                        this.RenreliaLogin(loginType, datas, callback);
                        break;
                    }
                case LoginType.GUEST:
                    {
                        // No uuid is passed, so the stored ClientUuid is sent.
                        this.RenreliaGuestLogin(callback);
                        break;
                    }
            }
        }

        /// <summary>
        /// Passes every login type on. Types RenreliaLogin has no case for are sent to the web exchange
        /// with no domain.
        /// </summary>
        public void LoginWithAccessToken(LoginType loginType, IDictionary<String, String> datas, OrangeDelegate callback)
        {
            this.RenreliaLogin(loginType, datas, callback);
        }

        public void TestLogin(String uuid, OrangeDelegate callback)
        {
            // A non-empty uuid here replaces the stored ClientUuid before the guest request is
            // sent.
            this.RenreliaGuestLogin(callback, uuid);
        }

        public void Logout(OrangeDelegate callback)
        {
            this.RenreliaLogout(callback);
        }
    }
}
