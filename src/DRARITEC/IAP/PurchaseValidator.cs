/*
 * Checks purchases against a remote HTTP validation service using Unity WWW requests run as
 * coroutines on the IAPManager singleton. Ping fetches a ping endpoint with a timeout and reports
 * true only when the JSON reply has success set to true. ValidatePurchase takes a purchase token
 * out of the Unity receipt JSON and posts it to a URL built from the app id and the store-specific
 * product id. It reports true only when the reply has both success and valid set to true. Network
 * errors, timeouts and malformed JSON are logged and reported as false.
 */
namespace DRARITEC.IAP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    using Newtonsoft.Json;

    using UnityEngine;
    using UnityEngine.Purchasing;

    internal class PurchaseValidator
    {
        private const string RootUrl = "https://api-mobile.validation.example";
        private const string PingUrl = RootUrl + "/api/ping";
        private const string ValidationUrlTemplate = RootUrl + "/api/apps/{0}/products/{1}/transactions/validate";
        /// <summary>
        /// Applies only to Ping; PerformValidation waits for its request with no time limit.
        /// </summary>
        private const float DEFAULT_TIMEOUT_SECONDS = 5f;

        /// <summary>
        /// Placed in the validation URL path ahead of the store-specific product id.
        /// </summary>
        private string _validationAppId;

        public PurchaseValidator(string validationAppId)
        {
            _validationAppId = validationAppId;
        }

        /// <summary>
        /// Runs on IAPManager.Instance, which creates the manager if none exists yet.
        /// </summary>
        public void Ping(Action<bool> callback)
        {
            ((MonoBehaviour) IAPManager.Instance).StartCoroutine(PerformPing(callback));
        }

        public void ValidatePurchase(ProductWrapper wrapper, Action<bool> callback)
        {
            ((MonoBehaviour) IAPManager.Instance).StartCoroutine(PerformValidation(wrapper, callback));
        }

        private IEnumerator PerformPing(Action<bool> callback)
        {
            // Counts down scaled frame time, so about five seconds of game time pass before the
            // timeout (roughly 300 frames at 60 fps).
            var timeout = DEFAULT_TIMEOUT_SECONDS;
            var www = new WWW(PingUrl);
            while (!www.isDone && timeout > 0f)
            {
                timeout -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (!www.isDone)
            {
                Debug.LogError("Ping failed: timeout!");
                callback(false);
                yield break;
            }

            if (www.error == null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(www.text);
                    // A missing key or non-bool value throws; the catch below logs it and the
                    // method reports false.
                    var success = (bool) response["success"];
                    if (success)
                    {
                        callback(true);
                        yield break;
                    }
                    Debug.LogWarning("Ping failed: " + www.text);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Can't parse " + www.text + ": " + ex);
                }
            }
            else
            {
                Debug.LogError("Ping failed: " + www.error);
            }

            // Reached on a refusal from the server, a parse error or an HTTP error.
            callback(false);
        }

        private IEnumerator PerformValidation(ProductWrapper wrapper, Action<bool> callback)
        {
            var product = wrapper.Product;
            string purchaseToken;
            try
            {
                // Any unexpected receipt shape throws inside GetPurchaseToken and fails validation
                // before any request is sent.
                purchaseToken = GetPurchaseToken(product.receipt);
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't extract purchase token from receipt: \"" + product.receipt + "\". Exception: " + ex);
                callback(false);
                yield break;
            }

            var www = CreateWww(product.definition.storeSpecificId, purchaseToken);
            yield return www;

            if (www.error != null)
            {
                Debug.LogError("Error when validating purchase: " + www.error);
                callback(false);
                yield break;
            }

            var response = www.text;
            try
            {
                // ParseResponse calls the callback itself; the catch covers JSON that lacks the
                // expected keys or types.
                ParseResponse(wrapper, response, callback);
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't parse response: " + ex);
                callback(false);
            }
        }

        private void ParseResponse(ProductWrapper wrapper, string response, Action<bool> callback)
        {
            var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
            var success = (bool) data["success"];
            // A reply without "valid" counts as invalid.
            var valid = data.ContainsKey("valid") && (bool) data["valid"];

            if (success && valid)
            {
                callback(true);
                return;
            }

            if (success)
            {
                // Without an "error_msg" key this lookup throws, and PerformValidation then logs
                // it and reports false.
                Debug.LogError("Transaction is not valid: " + data["error_msg"]);
            }
            else
            {
                Debug.LogError("Server can't validate transaction: " + data["error_msg"]);
            }

            callback(false);
        }

        private WWW CreateWww(string storeSpecificId, string purchaseToken)
        {
            var url = string.Format(ValidationUrlTemplate, _validationAppId, storeSpecificId);
            // The token is already a JSON string with its quotes, so it is inserted raw, and the
            // doubled braces are Format escapes. For example, token abc gives
            // {"purchase_token":"abc"}.
            var body = string.Format("{{\"purchase_token\":{0}}}", purchaseToken);
            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" },
                { "Content-Length", body.Length.ToString() }
            };
            var encoding = new UTF8Encoding();
            return new WWW(url, encoding.GetBytes(body), headers);
        }

        /// <summary>
        /// Unwraps three JSON layers: the receipt, its Payload string, then that payload's json
        /// string. It re-serializes purchaseToken, so the result includes JSON quotes.
        /// </summary>
        private string GetPurchaseToken(string json)
        {
            var receipt = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            var payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(receipt["Payload"].ToString());
            var purchaseData = JsonConvert.DeserializeObject<Dictionary<string, object>>(payload["json"].ToString());
            return JsonConvert.SerializeObject(purchaseData["purchaseToken"]);
        }
    }
}
