/*
 * Provides lazily loaded server settings read from a "Configuration" text asset holding JSON,
 * which Newtonsoft.Json turns into the private _Form struct. Each getter checks its own field for
 * the struct's default value (null, 0 or Unknown) and calls _Load on the first read, so no
 * explicit init call is needed. _Load replaces the whole struct at once, so one load fills every
 * field. While beta is true, the connection getters return the matching beta* values, which follow
 * the same lazy rule.
 */
using System;
using Newtonsoft.Json;



/// <summary>
/// 서버 설정.
/// </summary>
public static class EvriViaConfiguration
{
    /// <summary>
    /// 서버 종류.
    /// </summary>
    public enum Server
    {
        /// <summary>
        /// Unknown is 0, the default of an unloaded _Form, so server treats it as "not loaded yet";
        /// a file that omits server or sets it to 0 makes every read of server call _Load again.
        /// </summary>
        Unknown = 0,
        DrametorJP_TestServer,
        DrametorJP_DevServer,
        DrametorJP_AlphaServer,
        DrametorJP_BetaServer,
        DrametorJP_LiveServer,
        Beltelin_InServer,
        HangameJP_LiveServer,
        HangameJP_BetaServer,
    }

    /// <summary>
    /// Field names must match the JSON keys, because Newtonsoft maps object keys onto these public
    /// fields by name; keys missing from the JSON leave the field at its default.
    /// </summary>
    private struct _Form
    {
        public Server   server;
        public string   domain;
        public int      port;
        public string   protocol;
        public string   chatDomain;
        public int      chatPort;
        public string   chatSsl;
        public string   cdn;
        public string   cdnProtocol;
        public string   cdnAssetAuthId;
        public string   cdnAssetAuthPw;

        // beta domain
        public string   betaDomain;
        public int      betaPort;
        public string   betaProtocol;
        public string   betaChatDomain;
        public int      betaChatPort;
        public string   betaChatSsl;
        public string   betaCdn;
        public string   betaCdnProtocol;
        public string   betaCdnAssetAuthId;
        public string   betaCdnAssetAuthPw;

        public string   toastAppKey;
        public string   toastCompanyId;
        public string[] languages;
        public string   defaultLanguage;
        public bool     msgpack;

        public string   version;
        public int      revision;   
    }

    public static bool isTestBuild = false;
    /// <summary>
    /// Read on every access rather than at load time, so changing it switches domain, port,
    /// protocol, chat and cdn getters between the normal and beta fields at once, without
    /// reloading.
    /// </summary>
    public static bool beta = false;

    /// <summary>
    /// Stays a default struct until _Load succeeds; the getters rely on that default as their "not
    /// loaded" marker.
    /// </summary>
    private static _Form _form;
    /// <summary>
    /// Set only after a successful deserialize; msgpack, version and revision use it because false,
    /// null and 0 can be real loaded values for them.
    /// </summary>
    private static bool _load = false;

    public static Server server
    {
        get
        {
            if (_form.server == Server.Unknown)
                _Load();

            return _form.server;
        }
    }

    public static string domain
    {
        get {
            // Checked before the load test, so the beta branch delegates both loading and the
            // value to the beta* getter.
            if (beta)
            {
                return betaDomain;
            }

            if (_form.domain == null)
                _Load();

            return _form.domain;
        }
    }

    public static int port
    {
        get
        {
            if (beta)
            {
                return betaPort;
            }

            // A port of 0 doubles as "not loaded", so a configuration that omits port keeps
            // calling _Load on each read and still returns 0.
            if (_form.port == 0)
                _Load();

            return _form.port;
        }
    }

    public static string protocol
    {
        get {
            if (beta)
            {
                return betaProtocol;
            }

            if (_form.protocol == null)
                _Load();

            // Falls back to "http" only when the loaded file has no protocol; a present value,
            // even an empty string, is returned as is.
            return _form.protocol ?? "http";
        }
    }

    public static string chatDomain
    {
        get
        {
            if (beta)
            {
                return betaChatDomain;
            }

            if (_form.chatDomain == null)
                _Load();

            return _form.chatDomain;
        }
    }

    public static int chatPort
    {
        get
        {
            if (beta)
            {
                return betaChatPort;
            }

            if (_form.chatPort == 0)
                _Load();

            return _form.chatPort;
        }
    }

    public static string chatSsl
    {
        get
        {
            if (beta)
            {
                return betaChatSsl;
            }

            if (_form.chatSsl == null)
                _Load();

            return _form.chatSsl;
        }
    }

    public static string cdn
    {
        get
        {
            if (beta)
            {
                return betaCdn;
            }

            if (_form.cdn == null)
                _Load();

            return _form.cdn;
        }
    }

    public static string cdnProtocol
    {
        get
        {
            if (beta)
            {
                return betaCdnProtocol;
            }

            if (_form.cdnProtocol == null)
            {
                _Load();
            }

            // Same fallback as protocol: a missing cdnProtocol key yields "http" after the load
            // attempt.
            return _form.cdnProtocol ?? "http";
        }
    }

    public static string cdnAssetAuthId
    {
        get
        {
            if(beta)
            {
                return betaCdnAssetAuthId;
            }

            if(_form.cdnAssetAuthId == null)
            {
                _Load();
            }

            return _form.cdnAssetAuthId;
        }
    }

    public static string cdnAssetAuthPw
    {
        get
        {
            if(beta)
            {
                return betaCdnAssetAuthPw;
            }

            if(_form.cdnAssetAuthPw == null)
            {
                _Load();
            }

            return _form.cdnAssetAuthPw;
        }
    }

    public static string betaDomain
    {
        get
        {
            if (_form.betaDomain == null)
            {
                _Load();
            }

            return _form.betaDomain;
        }
    }

    public static int betaPort
    {
        get
        {
            // Uses 0 as the unloaded marker, like port, so an omitted betaPort stays 0 after every
            // reload.
            if(_form.betaPort == 0)
            {
                _Load();
            }

            return _form.betaPort;
        }
    }

    public static string betaProtocol
    {
        get
        {
            if(_form.betaProtocol == null)
            {
                _Load();
            }

            return _form.betaProtocol ?? "http";
        }
    }

    public static string betaChatDomain
    {
        get
        {
            if(_form.betaChatDomain == null)
            {
                _Load();
            }

            return _form.betaChatDomain;
        }
    }

    public static int betaChatPort
    {
        get
        {
            if(_form.betaChatPort == 0)
            {
                _Load();
            }

            return _form.betaChatPort;
        }
    }

    public static string betaChatSsl
    {
        get
        {
            if(_form.betaChatSsl == null)
            {
                _Load();
            }

            return _form.betaChatSsl;
        }
    }

    public static string betaCdn
    {
        get 
        {
            if(_form.betaCdn == null)
            {
                _Load();
            }
            
            return _form.betaCdn;
        }
    }

    public static string betaCdnProtocol
    {
        get
        {
            if(_form.betaCdnProtocol == null)
            {
                _Load();
            }

            return _form.betaCdnProtocol ?? "http";
        }
    }

    public static string betaCdnAssetAuthId
    {
        get
        {
            if(_form.betaCdnAssetAuthId == null)
            {
                _Load();
            }

            return _form.betaCdnAssetAuthId;
        }
    }

    public static string betaCdnAssetAuthPw
    {
        get
        {
            if(_form.betaCdnAssetAuthPw == null)
            {
                _Load();
            }

            return _form.betaCdnAssetAuthPw;
        }
    }

    public static string toastAppKey
    {
        get
        {
            if (_form.toastAppKey == null)
                _Load();

            return _form.toastAppKey;
        }
    }

    public static string toastCompanyId
    {
        get
        {
            if(_form.toastCompanyId == null)
            {
                _Load();
            }

            return _form.toastCompanyId;
        }
    }

    /// <summary>
    /// Returns the array held in _form itself, so a caller that edits its elements changes what
    /// later reads return.
    /// </summary>
    public static string[] languages
    {
        get
        {
            if(_form.languages == null)
            {
                _Load();
            }

            return _form.languages;
        }
    }

    public static string defaultLangauge
    {
        get
        {
            if (_form.defaultLanguage == null)
                _Load();

            return _form.defaultLanguage;
        }
    }

    public static bool msgpack
    {
        get
        {
            // Uses the _load flag instead of the field value because false is a valid loaded
            // setting that could not mark "unloaded".
            if (!_load)
                _Load();

            return _form.msgpack;
        }
    }

    public static string version
    {
        get
        {
            if (!_load)
                _Load();

            return _form.version;
        }
    }

    public static int revision
    {
        get
        {
            if (!_load)
                _Load();

            return _form.revision;
        }
    }

    /// <summary>
    /// Loads and parses the asset again on every call, replacing _form entirely; throws when the
    /// asset is missing, and a malformed JSON text lets the Newtonsoft exception reach the getter
    /// that triggered the load.
    /// </summary>
    private static void _Load()
    {
        // The asset is found by the name "Configuration" through EvriViaResourceManager.Load and
        // read as a TextAsset; a null result takes the throw branch below.
        var data = EvriViaResourceManager.Load<UnityEngine.TextAsset>("Configuration");
        if (data != null)
        {
            // JSON -> Form
            _Form config = JsonConvert.DeserializeObject<_Form>(data.text);

            // Form -> Class
            _form = config;
            // Only set after _form is assigned, so a failed parse or missing asset leaves the flag
            // false and the next read retries.
            _load = true;
        }
        else
        {
            // There are no built-in defaults: without the asset, every getter that needs a load
            // throws here, apart from the beta branches, whose beta* getters throw the same way.
            throw new InvalidOperationException("configuration does not exist.");
        }
    }
}
