using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRARITEC.IAP;
using MiniJSON;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

public class StoreManagerUtility
{
    public static readonly Dictionary<StoreManager.ePurchase, string> InAppIds = new Dictionary<StoreManager.ePurchase, string>
    {
        { StoreManager.ePurchase.BACKS_PACK1, "backpack1" },
        { StoreManager.ePurchase.MINIGAME_PACK1, "minigame1" },
        { StoreManager.ePurchase.MINIGAME_PACK2, "minigame2" },
        { StoreManager.ePurchase.STICKERS, "stickers" }
    };

    public static StoreManager.ePurchase IdToType(string id)
    {
        return InAppIds.FirstOrDefault(x => x.Value == id).Key;
    }

    public static ProductDefinition[] ProductDefinitions
    {
        get
        {
            return new List<ProductDefinition>
            {
                new ProductDefinition(InAppIds[StoreManager.ePurchase.MINIGAME_PACK1], "zenrivia_pak2", ProductType.NonConsumable),
                new ProductDefinition(InAppIds[StoreManager.ePurchase.MINIGAME_PACK2], "zenrivia_pak3", ProductType.NonConsumable),
                new ProductDefinition(InAppIds[StoreManager.ePurchase.BACKS_PACK1], "zenrivia_fon", ProductType.NonConsumable),
                new ProductDefinition(InAppIds[StoreManager.ePurchase.STICKERS], "zenrivia_nakleiki", ProductType.NonConsumable),
            }.ToArray();
        }
    }

    public static string ValidationId
    {
        get
        {
            string id = string.Empty;
#if !UNITY_EDITOR
#if UNITY_IPHONE || UNITY_IOS
            id = "7";
#elif UNITY_STANDALONE || UNITY_ANDROID
            id = "7";
#endif

#endif
            return id;
        }
    }

    public static string GooglePlayPublicKey
    {
        get
        {
            string key = string.Empty;
#if !UNITY_EDITOR

#if UNITY_IPHONE || UNITY_IOS


#elif UNITY_STANDALONE || UNITY_ANDROID
            key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

#endif

#endif
            return key;
        }
    }

    public static IObservable<Unit> VerifyAndroid(string signedData, string signature)
    {
        signedData = signedData.Replace("\\\"", "\"");
        var form = new WWWForm();
        form.AddField("signedData", signedData);
        form.AddField("signature", signature);
        string jsonString = "{\"signedData\":" + signedData + ",\"signature\":\"" + signature + "\"}";
        var headers = form.headers;
        headers["Content-Type"] = "application/json";
        return ObservableWWW.Post("https://app.cartoon-store.example/mobile/web/index.php?r=verification/android", Encoding.UTF8.GetBytes(jsonString), headers)
            .Select(result =>
            {
                if (result.Contains("{"))
                {
                    var answer = (Dictionary<string, object>)Json.Deserialize(result);
                    if (answer.ContainsKey("response") && answer["response"] != null)
                    {
                        answer = (Dictionary<string, object>)answer["response"];
                        if (answer.ContainsKey("purchase") && int.Parse(answer["purchase"].ToString()) == 1)
                        {
                            return Unit.Default;
                        }
                    }
                }
                throw new ArgumentOutOfRangeException();
            });
    }

    public static IObservable<Unit> Verify(string transactionId)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return VerifyAndroid(transactionId, transactionId);
        }
        return Observable.Empty<Unit>();
    }
}
