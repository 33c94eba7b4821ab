/*
 * Edits the user's nickname in a popup, using the same flow as the comment popup. InitData loads
 * the stored nickname, installs a validator that drops spaces as they are typed, and builds the
 * filter list once from the text asset. Submit closes at once if nothing changed. Otherwise it
 * requires 4 to 10 characters, passing ValidateJapaneseCharacters and no filter entry as a
 * substring, and shows one shared error popup on any failure. After a "0" response it stores the
 * name and refreshes the option and user info panels by name.
 */
using UnityEngine;
using System;

public class EvriViaUserOptionUI_PopupName : EvriViaUI
{
    public UIInput input;
    public UILabel lengthLabel;
    public UIButton okButton;

    public TextAsset filters;

    /// <summary>
    /// Lines of the filter asset, built once and reused.
    /// </summary>
    string[] _filters;

    public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }

    public void Show()
    {
        base.Show();
        InitData();
    }

    public override void InitData()
    {
        base.InitData();

        input.defaultText = string.Empty;
        input.Set(DataManager.instance.UdUserInfo.nickname);
        // Set again on every InitData, so it replaces any other validator on this input.
        input.onValidate = _OnValidate;
        if(_filters == null) {
            char[] newline = {'\r','\n'};
            // CR and LF are both separators, and empty entries are removed so a blank line cannot
            // match every name.
            _filters = filters.text.Split(newline, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public override void Back()
    {
        Hide();
    }

    public void Submit()
    {
        SoundManager.PlaySFX("Click");

        string newNickname = input.value;
        // Ordinal comparison; the same name closes the popup without a request.
        if(newNickname.Equals(DataManager.instance.UdUserInfo.nickname)) {
            Hide();
        }
        else {
            // For example, lengths 3 and 11 are rejected, while 4 and 10 pass.
            if(newNickname.Length < 4 || newNickname.Length > 10) {
                var info = EvriViaUIPopup.Info.OneButtonDefault;
                info.title = LocalizationManager.GT_Etc("useroption_nick_text_error_title");
                info.message = LocalizationManager.GT_Etc("useroption_nick_text_error");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else if(!GlobalFunc.GetInstance().ValidateJapaneseCharacters(newNickname)) {
                var info = EvriViaUIPopup.Info.OneButtonDefault;
                info.title = LocalizationManager.GT_Etc("useroption_nick_text_error_title");
                info.message = LocalizationManager.GT_Etc("useroption_nick_text_error");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else {
                // Case-sensitive substring check; the first match shows the popup and returns
                // before any request.
                for(int i = 0; i < _filters.Length; ++i) {
                    string filter = _filters[i];
                    if(newNickname.Contains(filter)) {
                        var info = EvriViaUIPopup.Info.OneButtonDefault;
                        info.title = LocalizationManager.GT_Etc("useroption_nick_text_error_title");
                        info.message = LocalizationManager.GT_Etc("useroption_nick_text_error");
                        EvriViaUIManager.Inst.ShowPopup(info);
                        return;
                    }
                }

                NetworkManager.ModifyNickname(DataManager.instance.UdUserInfo.sNo, newNickname, 
                                              delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
                    var data = res.GetData<NetworkManager.ModifyNicknameResult>();
                    if(data.Code.Equals("0")) {
                        // Stores the value captured when Submit ran.
                        DataManager.instance.UdUserInfo.nickname = newNickname;

                        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Option_UserOption);
                        if(ui != null) {
                            // Refresh is looked up by name, so a renamed method goes unnoticed
                            // until run time.
                            ui.Invoke("Refresh", 0f);
                        }

                        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_UserInfo);
                        if(ui != null) {
                            ui.Invoke("Refresh", 0f);
                        }

                        Hide();
                    }
                    else {
                        // A failure code leaves the popup open for another try.
                        NetworkManager.APIError(data.Code, string.Empty);
                        return;
                    }
                });
            }
        }
    }

    public void OnTextChange()
    {
        lengthLabel.text = string.Format("({0}/{1})", input.value.Length, 10);
        // Yellow marks both bounds: for example, "(3/10)" and "(11/10)" show yellow, and "(4/10)"
        // shows white.
        if(input.value.Length < 4 || input.value.Length > 10) {
            lengthLabel.color = Color.yellow;
        }
        else {
            lengthLabel.color = Color.white;
        }
    }

    public void Close()
    {
        SoundManager.PlaySFX("WindowClose");
        Back();
    }

    char _OnValidate(string str, int len, char ch)
    {
        if(ch == ' ') {
            // For NGUI's UIInput, returning 0 rejects the typed character, so a space is never
            // inserted; every other character is passed through unchanged.
            return (char)0;
        }
        return ch;
    }
}
