using System;
using System.Collections.Generic;

namespace Talvovik
{
    /// <summary>
    /// Sign-in component, got from OrangeImpl.GetComponent&lt;IAuth&gt;().
    /// </summary>
    public interface IAuth
    {
        void Login(LoginType loginType, IDictionary<String, String> datas, OrangeDelegate callback);
        void LoginWithAccessToken(LoginType loginType, IDictionary<String, String> datas, OrangeDelegate callback);
        void TestLogin(String uuid, OrangeDelegate callback);
        void Logout(OrangeDelegate callback);
    }

    /// <summary>
    /// Launching component: fetches the launching settings (client id, app ids, report keys).
    /// </summary>
    public interface ILaunching
    {
        void RequestLaunchingInfo(OrangeDelegate callback);
    }

    public interface IPlayer
    {
    }

    public interface IProfile
    {
    }
}
