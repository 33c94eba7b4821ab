using Newtonsoft.Json;
using System;
using System.Collections.Generic;

/// <summary>
/// 게임 IAP 인터페이스
/// </summary>
public class EvriViaIAPHelper : RENRELIAPayment.RENRELIAGoogleProductInfoCB, RENRELIAPayment.RENRELIAProductInfosCB, RENRELIAPayment.RENRELIAPurchaseCB, RENRELIAItemDelivery.RENRELIARequestItemDeliveryCB
{
    private static EvriViaIAPHelper _sharedInstance = null;

    public EvriViaIAPHelper()
    {
        // 로그인 처리를 관리하는 클래스를 초기화 합니다.
        if (!EvriViaLoginManager.initialized)
        {
            EvriViaLoginManager.Init();
        }

        // 로그인 과정이 종료된 것을 통보 받는 핸들러를 추가합니다.
        EvriViaLoginManager.onLogin += _OnLogin;
    }

    ~EvriViaIAPHelper()
    {
        // 로그인 과정이 종료된 것을 통보 받는 핸들러를 삭제합니다.
        EvriViaLoginManager.onLogin -= _OnLogin;
    }

    private static Dictionary<string, int> _gdStoreDiaMap = new Dictionary<string, int>();
    private static Dictionary<string, string> _itemIdToProductIdMap = new Dictionary<string, string>();
    private static Dictionary<string, ProductInfo> _productIdToInfoMap = new Dictionary<string, ProductInfo>();
    static ProductInfo _currentPurchase;
    private static Action<bool> _loadProductInfosHandler = null;

    private static bool _isAPIConnecting = false;

    private static bool _requestedLoadingProductInfosOnOffline = false;
    private static bool _loadingProductInfos = false;

    /// <summary>
    /// 초기화.
    /// </summary>
    public static void Init()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new EvriViaIAPHelper();
        }
    }

    /// <summary>
    /// 로그인 과정이 종료된 것을 통보 받는 핸들러입니다.
    /// </summary>
    private static void _OnLogin(bool success, string errorCode, string errorMsg)
    {
        if (_requestedLoadingProductInfosOnOffline)
        {
            _requestedLoadingProductInfosOnOffline = false;
            if (success)
            {
                LoadProductInfos(_loadProductInfosHandler);
            }
            else
            {
                if (_loadProductInfosHandler != null)
                    _loadProductInfosHandler(false);
                _loadProductInfosHandler = null;
            }
        }
    }

    /// <summary>
    /// 상품 정보 조회.
    /// </summary>
    public static void LoadProductInfos(Action<bool> loadProductInfosHandler)
    {
        // 이미 요청 중이면 핸들러만 등록!
        if (_loadingProductInfos)
        {
            _loadProductInfosHandler = loadProductInfosHandler;
        }
        else
        {
            // 최초 로딩시 오프라인 상태 (로그인 중)
            if (EvriViaLoginManager.isLoggingIn)
            {
                // 요청된 딜레이 로드
                UnityEngine.Debug.Log("RENRELIA 상품 조회 - 로그인 이후 수행");
                _requestedLoadingProductInfosOnOffline = true;
                _loadProductInfosHandler = loadProductInfosHandler;
                return;
            }

            // 로그인 하지 않은 경우 로딩 실패
            if (string.IsNullOrEmpty(EvriViaLoginManager.sNo))
            {
                UnityEngine.Debug.Log("RENRELIA 상품 조회 - 로그인하지 않음");
                loadProductInfosHandler(false);
                return;
            }

            // 최초 요청 조회 수행
            if (_itemIdToProductIdMap.Count == 0)
            {
                // StoreDia 데이터 Map
                if (_gdStoreDiaMap.Count == 0)
                {
                    DataManager.GdStoreDiaCollection gdStoreDiaCollection = DataManager.instance.GdStoreDiaInfo;
                    for (int i = 0, count = gdStoreDiaCollection.Count; i < count; ++i)
                    {
                        GdStoreDia gdStoreDia = gdStoreDiaCollection.list[i];
                        _gdStoreDiaMap[gdStoreDia.itemId] = gdStoreDia.id;
                    }
                }
                _loadingProductInfos = true;

                _loadProductInfosHandler = loadProductInfosHandler;
                RENRELIAPayment.LoadProductInfos(_sharedInstance);
                UnityEngine.Debug.Log("RENRELIA 상품 조회 시작!");
            }
            // 재요청 시 결과 리턴!
            else
            {
                UnityEngine.Debug.Log("RENRELIA 상품 이미 조회 완료함");
                if (loadProductInfosHandler != null)
                    loadProductInfosHandler(true);
            }
        }
    }

    #region interface RENRELIAPayment.RENRELIAProductInfosCB

    /// <summary>
    /// 결제 정보 조회 결과.
    /// </summary>
    public void onProductInfos(List<RENRELIAPaymentProductInfo> productInfos, RENRELIAResult result)
    {
        if (result.IsSuccess())
        {
            UnityEngine.Debug.Log("RENRELIA 상품 조회 성공!");

            List<string> googleProductIdList = new List<string>();
            for (int i = 0; i < productInfos.Count; ++i)
            {
                RENRELIAPaymentProductInfo productInfo = productInfos[i];
                string productId = productInfo.GetProductID();
                string currency = productInfo.GetCurrency();
                double price = productInfo.GetPrice();
                string priceText = string.Format("{0}{1:N2}", currency, price);
                googleProductIdList.Add(productId);

                UnityEngine.Debug.Log(string.Format("product(id:{0},currency:{1},price:{2:0.##},text:{3}", productId, currency, price, priceText));
                List<RENRELIAPaymentItemInfo> productItemInfos = productInfo.GetItemInfoList();
                for (int j = 0; j < productItemInfos.Count; ++j)
                {
                    string itemId = productItemInfos[j].GetItemID();
                    int itemQty = productItemInfos[j].GetItemQuantity();
                    _itemIdToProductIdMap[itemId] = productId;

                    ProductInfo productInfoTemp = new ProductInfo();
                    productInfoTemp.itemId = itemId;
                    productInfoTemp.itemCode = productId;
                    productInfoTemp.amount = itemQty;
                    productInfoTemp.price = price;
                    productInfoTemp.currency = currency;
                    productInfoTemp.priceText = priceText;
                    _productIdToInfoMap[productId] = productInfoTemp;
                }
            }

            RENRELIAPayment.LoadGoogleIabProductInfos(googleProductIdList, this);
        }
        else
        {
            UnityEngine.Debug.Log("RENRELIA 상품 조회 실패!");
            _loadingProductInfos = false;
            if (_loadProductInfosHandler != null)
            {
                _loadProductInfosHandler(false);
                _loadProductInfosHandler = null;
            }
        }
    }

    public void onProductInfos(List<GoogleProductInfo> googleProductInfoList)
    {
        UnityEngine.Debug.Log(string.Format("Google 상품 조회 결과 : {0}", googleProductInfoList.Count));
        for (int i = 0; i < googleProductInfoList.Count; ++i)
        {
            GoogleProductInfo googleProductInfo = googleProductInfoList[i];
            
            ProductInfo productInfo;
            if (_productIdToInfoMap.TryGetValue(googleProductInfo.mProductId, out productInfo))
            {
                productInfo.priceText = googleProductInfo.mPrice;
                _productIdToInfoMap[googleProductInfo.mProductId] = productInfo;
            }
        }

        _loadingProductInfos = false;
        if (_loadProductInfosHandler != null)
        {
            _loadProductInfosHandler(true);
            _loadProductInfosHandler = null;
        }
    }

    /// <summary>
    /// 유료 재화 상품 정보.
    /// </summary>
    public struct ProductInfo
    {
        public string itemId;   // String: 상품 코드 ("dia_20"), RENRELIA API에 전달 : 조회, 결제 시 사용
        public string itemCode; // String: 스토어 상품 ID, BI 로그 전달 시 사용

        public string currency; // String: 통화 코드
        public int amount;      // Integer: 상품 개수
        public double price;    // Double: 상품 가격

        public string priceText;    // String: 상품 가격 문자열 (타 서비스 통합 가격 표시용)
    }

    /// <summary>
    /// 아이템ID로 제품 정보 조회.
    /// </summary>
    public static ProductInfo GetProductInfo(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return new ProductInfo();
        }

        string productId = null;
        ProductInfo productInfo = new ProductInfo();
        if (_itemIdToProductIdMap.TryGetValue(itemId, out productId) && productId != null)
        {
            if (_productIdToInfoMap.TryGetValue(productId, out productInfo))
            {
                return productInfo;
            }
            else return productInfo;
        }
        else return productInfo;
    }

    /// <summary>
    /// 아이템ID로 제품 가격 문자열 조회.
    /// </summary>
    public static string GetPriceText(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return string.Empty;
        }

        string productId = null;
        ProductInfo productInfo = new ProductInfo();
        if (_itemIdToProductIdMap.TryGetValue(itemId, out productId) && productId != null)
        {
            if (_productIdToInfoMap.TryGetValue(productId, out productInfo))
            {
                return productInfo.priceText ?? string.Empty;
            }
            return string.Empty;
        }
        else return string.Empty;
    }
    #endregion

    #region interface RENRELIAPayment.RENRELIAPurchaseCB
    /// <summary>
    /// 상점 구매 신청.
    /// </summary>
    public static void Purchase(GdStoreDia gdStoreDia)
    {
        EvriViaUIManager.Inst.ShowLoadingIndicator();

        string itemId = gdStoreDia.itemId;
        string productId = string.Empty;
        if (!_itemIdToProductIdMap.TryGetValue(itemId, out productId))
        {
            productId = string.Empty;
        }
        else 
        {
            _productIdToInfoMap.TryGetValue(productId, out _currentPurchase);
        }

        RENRELIAPayment.Purchase(productId, (RENRELIAPayment.RENRELIAPurchaseCB)_sharedInstance);
    }

    public void OnPurchase(RENRELIAResult result)
    {
        EvriViaUIManager.Inst.HideLoadingIndicator();

        if (result.IsSuccess())
        {
            UnityEngine.Debug.Log("RENRELIA 결제 성공!");

            // 결제 완료
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("shop_complete_popup"));

            // BI 로그 수집
            if (_currentPurchase.itemCode != null)
            {
                EvriViaAppTracker.TracePurchase(_currentPurchase.itemCode, (float)_currentPurchase.price, _currentPurchase.currency,
                                              DataManager.instance.UdUserInfo.userRank);
                EvriViaAppTracker.TraceMoneyAcquisition(_currentPurchase.itemCode, "0", _currentPurchase.amount,
                                                      DataManager.instance.UdUserInfo.userRank);
            }

            RENRELIAItemDelivery.RequestItemDelivery(this);
        }
        else
        {
            UnityEngine.Debug.Log(string.Format("RENRELIA 결제 실패! (code:{0}, msg:{1})", result.GetCode(), result.GetMessage()));

            // 결제 실패
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("shop_error_buy"));
        }

        _currentPurchase = new ProductInfo();
    }
    #endregion

    #region interface RENRELIARequestItemDeliveryCB
    public void OnRequestItemDelivery(RENRELIAResult result, long transactionId, List<RENRELIAItemDelivery.RENRELIAItemInfo> itemInfoList, string receipt)
    {
        if (result.IsSuccess())
        {
            UnityEngine.Debug.Log("RENRELIA 아이템 배송 확인!");
            int buyType = 1;
#if !UNITY_IPHONE
            buyType = 2;    // Android platform (include Windows Phone)
#endif
            NetworkManager.BuyDia(
                DataManager.instance.UdUserInfo.sNo,
                transactionId,
                buyType,
                _BuyDiaResponse
            );
        }
        else
        {
            UnityEngine.Debug.Log("RENRELIA 아이템 배송 실패!");

            // 결제 실패
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("shop_error_buy"));
        }
    }

    private void _BuyDiaResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.BuyDiaResult result = res.GetData<NetworkManager.BuyDiaResult>();

        if (result.Code.Equals("0"))
        {
            UdUser udUserInfo = DataManager.instance.UdUserInfo;
            udUserInfo.userDiaPay = result.remainUserDiaPay;
            DataManager.instance.UdUserInfo = udUserInfo;

            EvriViaCommonTopUI ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            if (ui == null)
            {
                ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
            }
            if (ui != null)
            {
                ui.RefreshLocoPoint(true);
            }

            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);
        }
        else if (result.Code.Equals("8002"))
        {   // 중복 빌링 : 강제 업데이트 처럼 처리합니다.
            NetworkManager.APIError(result.Code, string.Empty, () =>
            {
                UnityEngine.Application.Quit();
            }, LocalizationManager.GT_Etc("Quit"));
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }

        _isAPIConnecting = false;
    }
    #endregion
}
