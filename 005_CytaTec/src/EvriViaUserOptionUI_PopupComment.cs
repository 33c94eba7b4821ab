/*
 * Edits the user's profile comment in a popup. Showing it runs InitData, which puts the stored
 * comment in the input and builds the word filter list once from the text asset's lines. Submit
 * closes at once if nothing changed. Otherwise it rejects text over 60 characters, text failing
 * ValidateJapaneseCharacters or text containing any filter entry, and each case shows the same
 * error popup. Only after a "0" response is the comment stored and the option and user info panels
 * refreshed. OnTextChange keeps the length counter in step with the same 60 limit.
 */
using UnityEngine;
using System;

public class EvriViaUserOptionUI_PopupComment : EvriViaUI
{
    public UIInput input;
    public UILabel lengthLabel;
    public UIButton okButton;

    public TextAsset filters;

    /// <summary>
    /// Filled on the first InitData and kept for later showings.
    /// </summary>
    string[] _filters;

    public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }

    /// <summary>
    /// Reloads the stored comment on every opening, so unsent edits are dropped.
    /// </summary>
    public void Show()
    {
        base.Show();
        InitData();
    }

    public override void InitData()
    {
        base.InitData();

        input.defaultText = string.Empty;
        input.Set(DataManager.instance.UdUserInfo.userComment);
        if(_filters == null) {
            char[] newline = {'\r','\n'};
            // Splitting on both CR and LF with RemoveEmptyEntries prevents empty entries from CRLF
            // line ends; an empty entry would match every comment through Contains.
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

        string newComment = input.value;
        // Ordinal, case-sensitive comparison; an identical comment sends no request.
        if(newComment.Equals(DataManager.instance.UdUserInfo.userComment)) {
            Hide();
        }
        else {
            // Length counts UTF-16 code units, so some characters count as two.
            if(newComment.Length > 60) {
                var info = EvriViaUIPopup.Info.OneButtonDefault;
                info.title = LocalizationManager.GT_Etc("useroption_comment_text_error_title");
                info.message = LocalizationManager.GT_Etc("useroption_comment_text_error");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else if(!GlobalFunc.GetInstance().ValidateJapaneseCharacters(newComment)) {
                var info = EvriViaUIPopup.Info.OneButtonDefault;
                info.title = LocalizationManager.GT_Etc("useroption_comment_text_error_title");
                info.message = LocalizationManager.GT_Etc("useroption_comment_text_error");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else {
                // Plain case-sensitive substring match; the first hit shows the popup and returns
                // before any request is sent.
                for(int i = 0; i < _filters.Length; ++i) {
                    string filter = _filters[i];
                    if(newComment.Contains(filter)) {
                        var info = EvriViaUIPopup.Info.OneButtonDefault;
                        info.title = LocalizationManager.GT_Etc("useroption_comment_text_error_title");
                        info.message = LocalizationManager.GT_Etc("useroption_comment_text_error");
                        EvriViaUIManager.Inst.ShowPopup(info);
                        return;
                    }
                }

                NetworkManager.ModifyUserComment(DataManager.instance.UdUserInfo.sNo, newComment, 
                                                 delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
                    var data = res.GetData<NetworkManager.ModifyUserCommentResult>();
                    if(data.Code.Equals("0")) {
                        DataManager.instance.UdUserInfo.userComment = input.value;

                        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Option_UserOption);
                        if(ui != null) {
                            // Refresh is invoked by name, so a missing or renamed method is caught
                            // only at run time.
                            ui.Invoke("Refresh", 0f);
                        }

                        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_UserInfo);
                        if(ui != null) {
                            ui.Invoke("Refresh", 0f);
                        }

                        Hide();
                    }
                    else {
                        // On failure the popup stays open with the text intact.
                        NetworkManager.APIError(data.Code, string.Empty);
                        return;
                    }
                });
            }
        }
    }

    public void OnTextChange()
    {
        // For example, 65 characters show "(65/60)" in yellow; 60 or fewer show it in white.
        lengthLabel.text = string.Format("({0}/{1})", input.value.Length, 60);
        if(input.value.Length > 60) {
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
}
