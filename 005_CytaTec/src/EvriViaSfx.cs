using System.Collections.Generic;

/// <summary>
/// Sound and camera-shake cues of one boss model, read from a "bosssfx" entry of UnitSfxData.
/// id is the model name (Global.sfxTriggerData key); each SfxInfo names the animation clip it
/// belongs to, the sound to play after delay seconds, and the shakes to play when the unit is hit
/// during that clip.
/// </summary>
public class EvriViaSfx
{
    public class Shake
    {
        public float delay;
        public float duration;
        public float scale;
    }

    public class SfxInfo
    {
        public string clipName;
        public string sfxName;
        public float delay;
        public List<Shake> listShake = new List<Shake>();
    }

    public string id;
    public List<SfxInfo> listSfxInfo = new List<SfxInfo>();

    public static EvriViaSfx ParseData(Dictionary<string, object> data)
    {
        EvriViaSfx sfx = new EvriViaSfx();
        sfx.id = data["id"].ToString();

        object temp;
        if (data.TryGetValue("listSfxInfo", out temp) && temp is List<object>)
        {
            foreach (Dictionary<string, object> infoData in (List<object>)temp)
            {
                SfxInfo info = new SfxInfo();
                info.clipName = infoData["clipName"].ToString();
                info.sfxName = infoData["sfxName"].ToString();
                info.delay = _Float(infoData, "delay");

                object shakes;
                if (infoData.TryGetValue("listShake", out shakes) && shakes is List<object>)
                {
                    foreach (Dictionary<string, object> shakeData in (List<object>)shakes)
                    {
                        Shake shake = new Shake();
                        shake.delay = _Float(shakeData, "delay");
                        shake.duration = _Float(shakeData, "duration");
                        shake.scale = _Float(shakeData, "scale");
                        info.listShake.Add(shake);
                    }
                }
                sfx.listSfxInfo.Add(info);
            }
        }
        return sfx;
    }

    private static float _Float(Dictionary<string, object> data, string key)
    {
        object value;
        if (data.TryGetValue(key, out value) && value != null)
        {
            return float.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }
        return 0f;
    }
}
