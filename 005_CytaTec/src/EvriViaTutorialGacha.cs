/*
 * Drives one tutorial scenario step that shows a gacha pull. Start plays the scenario, and the
 * scenario's end hands over to End, which leaves for the main scene. Run takes command strings.
 * "gacha" loads the gacha effect bundle, opens the Gacha UI with a fixed store entry, and that
 * UI's SetData callback sends the gamble request. The response updates the cached user data and
 * passes the rolled units back to the same UI. "gacha2" makes the gacha result advance the
 * scenario.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EvriViaTutorialGacha : MonoBehaviour {

    /// <summary>
    /// Instance of the gacha effect prefab, created on the first "gacha" command. While it stays
    /// null, each "gacha" call loads the bundle again. Once it is set, later "gacha" calls do
    /// nothing and never call Next.
    /// </summary>
    EvriViaGachaEvent _gachaEvent = null;

    public void Start() {
        EvriViaScenarioUI.Show(
            "Tutorial_7_Gamble_2",
            (load) => {
                // The skip button is disabled as soon as the scenario loads, so the player cannot
                // bypass the pull.
                EvriViaScenarioUI.current.disablesSkipButton = true;
            },
            (end) => {
                End();
            }
            );
    }

    public void End() {
        // Leaves the tutorial for the Main scene through the Loading scene in Quest mode. Both the
        // scenario end and a failed gamble response come here.
        SceneManager.NextScene("Main", "Loading", null, null, GameMode.Quest);
    }

    public void Run(string method) {
        // A null or empty command is ignored. Any string other than "gacha" or "gacha2" also falls
        // through without effect.
        if (string.IsNullOrEmpty(method)) { return; }

        if (method.Equals("gacha")) {

            if (_gachaEvent == null) {
                EvriViaUIManager.Inst.ShowLoadingIndicator();

                EvriViaResourceManager.LoadAssetBundleAsync(
                    "Gameplay/UIEffect",
                    null,
                    (success) => {
                        if (success) {
                            GameObject prefab = EvriViaResourceManager.Load<GameObject>("Gameplay/UIEffect:GachaEvent");

                            if (prefab != null) {
                                // The clone is kept but deactivated. It is handed to the Gacha UI
                                // below, which decides when to show it.
                                _gachaEvent = (Instantiate(prefab) as GameObject).GetComponent<EvriViaGachaEvent>();
                                _gachaEvent.name = "GachaEvent";

                                _gachaEvent.transform.localPosition = Vector3.zero;
                                _gachaEvent.transform.localEulerAngles = Vector3.zero;
                                _gachaEvent.transform.localScale = Vector3.one;

                                _gachaEvent.gameObject.SetActive(false);
                            }

                            // The main camera and scene fog are turned off while the gacha UI is
                            // up. Only the camera is turned back on, in the onHide handler.
                            Camera mainCamera = Camera.main;
                            if (mainCamera != null) {
                                mainCamera.enabled = false;
                            }
                            RenderSettings.fog = false;


                            // If the prefab failed to load, the UI is still shown, with a null
                            // gachaEvent.
                            EvriViaUIManager.Inst.HideLoadingIndicator();
                            EvriViaGacha gacha = (EvriViaGacha)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Gacha, true);
                            gacha.gachaEvent = _gachaEvent;
                            gacha.onHide += delegate {
                                if (mainCamera != null) {
                                    mainCamera.enabled = true;
                                }
                            };

                            // Fixed store entry for the tutorial: id 99 is the same id that
                            // _StartGacha sends to the server, so the two must change together.
                            UnitStoreList data = new UnitStoreList();
                            data.id = 99;
                            data.unitGroupId = 10;
                            data.saleType = 5;
                            data.unitCount = 1;
                            data.bonusCount = 0;
                            gacha.SetData(data, () => {
                                _StartGacha();
                            });
                        } else {
                            EvriViaUIManager.Inst.HideLoadingIndicator();
                        }

                        // Runs whether or not the bundle loaded, so a failed load still moves the
                        // scenario on, without a gacha UI.
                        EvriViaScenarioUI.current.Next();
                    }
                );
            }

        } else if (method.Equals("gacha2")) {
            // Relies on the Gacha UI opened by the earlier "gacha" command. If it was never shown,
            // GetUI is expected to return null and the assignment below would throw.
            EvriViaGacha gacha = EvriViaUIManager.Inst.GetUI<EvriViaGacha>(EvriViaUIManager.Kind.Gacha);
            //시연작에 와이프 아웃을 넣기는 너무 시간이 촉박하니 급한대로 연출을 강제 Skip되게 한다
            gacha._onGachaResult = () => {
                EvriViaScenarioUI.current.Next();
            };
        }
    }

    void _StartGacha() {
        // Sends the gamble for store entry 99 under the current user's sNo; _UnitGambleResponse
        // handles the reply.
        NetworkManager.UnitGamble(DataManager.instance.UdUserInfo.sNo, 99, _UnitGambleResponse);
    }

    void _UnitGambleResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
        NetworkManager.UnitGambleResult data = res.GetData<NetworkManager.UnitGambleResult>();

        // A code of "0" means success. Any other code goes to the shared API error handler, whose
        // callback ends the tutorial.
        if (data.Code.Equals("0")) {
            // 유저정보 갱신
            DataManager.instance.UdUserInfo = data.UdUser;
            // The server's user record replaces the local one, then its tutorial status is forced
            // to 11 on top of whatever the server sent.
            DataManager.instance.UdUserInfo.statusTutorial = 11;    // 가챠 화면 임시

            // 겜블 결과로 변경된 유닛/장비/이벤트 정보 갱신
            DataManager.instance.UpdateUdUnitInfo(data.UdUnit, false);
            DataManager.instance.UpdateUdEquipInfo(data.UdEquip, false);
            DataManager.instance.UpdateUdEvent(data.UdEvent);
            // Prefers the regular top bar and falls back to the adventure variant. If neither is
            // open, nothing is refreshed.
            EvriViaCommonTopUI commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            if (commonTop == null) {
                commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
            }
            if (commonTop != null)
                commonTop.Refresh(true);

            _SetResultData(data.UdUnit);
        } else {
            NetworkManager.APIError(data.Code, string.Empty, () => {
                End();
            }, null);
        }
    }

    /// <summary>
    /// Makes sure the named asset bundle is current before showing the rolled units. It fetches the
    /// server's version list, compares it with the local copy, and downloads whatever
    /// CheckAssetBundleVersions reports. If nothing needs updating, it shows the results at once. A
    /// failure at either stage leads to the retry popup.
    /// </summary>
    void _DownloadGachaUnitAssetBundle(UdUnit[] UdUnit, string abName) {

        EvriViaUIManager.Inst.ShowLoadingIndicator();

        // 최신버전 정보 다운받기
        EvriViaResourceManager.GetLatestAssetBundleVersionInfo((infoServer) => {
            if (infoServer != null) {
                // 최신 번들 목록 확인해서 다운받기
                EvriViaAssetBundleVersionInfo infoLocal = EvriViaResourceManager.GetLocalAssetBundleVersionInfo();
                long diskSizeInBytes = 0L;
                HashSet<string> updated = new HashSet<string>();
                updated.Add(abName);

                updated = EvriViaResourceManager.CheckAssetBundleVersions(infoServer, infoLocal, updated, out diskSizeInBytes);

                if (updated.Count > 0) { // 갱신할 에셋번들이 있으면

                    EvriViaResourceManager.DownloadLatestAssetBundles(
                        infoServer,
                        infoLocal,
                        updated,
                        null,
                        (abInfo) => {
                            string name = abInfo.abName;
                            bool success = abInfo.success;

                            // Only a successful result for abName shows the units and sends the
                            // log entry. A result for any other bundle name, or a failed download,
                            // opens the retry popup.
                            if (name.Equals(abName) && success) {
                                _SetResultData(UdUnit);
                                NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 1990, abInfo.ToString());
                            } else {
                                _DownloadGachaUnitAssetBundleFailedPopup(UdUnit, abName);
                            }
                        },
                        null
                    );

                } else { // 없으면
                    _SetResultData(UdUnit);
                }
            } else {
                _DownloadGachaUnitAssetBundleFailedPopup(UdUnit, abName);
            }
        });
    }

    /// <summary>
    /// Hides the spinner and offers a retry. The popup callback restarts the whole version check
    /// and download with the same units and bundle name, so a retry can repeat without limit.
    /// </summary>
    void _DownloadGachaUnitAssetBundleFailedPopup(UdUnit[] UdUnit, string abName) {
        EvriViaUIManager.Inst.HideLoadingIndicator();
        EvriViaUIManager.Inst.ShowPopup(
            LocalizationManager.GT_Etc("download_failed_msg"),
            LocalizationManager.GT_Etc("Retry"),
            (resPopup) => {
                _DownloadGachaUnitAssetBundle(UdUnit, abName);
            }
        );
    }

    /// <summary>
    /// Hides the loading indicator, brings up the Gacha UI (or returns it if it is already open),
    /// and passes it the rolled units. The completion callback is left empty.
    /// </summary>
    void _SetResultData(UdUnit[] UdUnit) {
        EvriViaUIManager.Inst.HideLoadingIndicator();

        EvriViaGacha ui = (EvriViaGacha)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Gacha, true);
        ui.SetResultData(UdUnit, () => {
        });
    }

}
