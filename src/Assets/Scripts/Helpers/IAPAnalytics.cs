/*
 * Reports each step of an in-app purchase to the server, from init through validation to
 * completion. The purchase id is kept in PlayerPrefs under "purchase_id" and sent with every
 * event, so the server can link events from the same purchase. An init event resets the stored id
 * to -1 before the request is built. The purchase_id in each server reply then replaces the stored
 * id. InputParams is the request body; RootObject and Payload describe the reply.
 */
using Assets.Scripts.Api;
using Proyecto26;
using System;
using Welsano;
using Welsano.Helpers;
using UnityEngine;


namespace Assets.Scripts.Helpers
{
    public class IAPAnalytics : MonoBehaviour
    {

        public enum IAPState
        {
              init,
              canceled,
              validation_error,
              validated,
              completed_error,
              completed
        }

        /// <summary>
        /// The state name becomes part of the endpoint; for example, IAPState.validated passes
        /// "validated".
        /// </summary>
        public static void TrackEvent(IAPState state, string productId, string pCurrency, string transactionId = "", string pReceipt = "" )
        {
            if (state == IAPState.init)
            {
                 // The reset comes before the request body is built, so GetPurchaseID below
                 // returns -1 for an init event.
                 UpdatePurchaseID(-1);
            }

            // Any platform other than "ios" is reported as googleplay.
            string platformStr = "googleplay";
            if(RestApi.getPlatform() == "ios")
            {
                platformStr = "applepay";
            }
            else if (RestApi.getPlatform() == "android")
            {
                platformStr = "googleplay";
            }

            var eventRequest = new RequestHelper
            {
                Uri = RestApi.PostAPI_ReportIAP(state.ToString()),
                Method = "POST",
                Headers = GameManager.Instance.getGameData().buildAuthDict(),
                Body = new InputParams()
                {
                   ad_id = AdvertisingID.getAdvertisingID(),
                   product_id = productId,
                   currency = pCurrency,
                   language = Utils.GetLocaleCode(),
                   provider = platformStr,
                   purchase_id = GetPurchaseID(),
                   transaction_id = transactionId,
                   receipt = pReceipt
                }
            };

            // The stored id changes only when the reply arrives, after this method has returned.
            RestClient.Post(eventRequest).Then(response => {

                try
                {
                    Debug.Log(response.Text);
                    RootObject root = JsonUtility.FromJson<RootObject>(response.Text);
                    UpdatePurchaseID(root.payload.purchase_id);
                }
                catch (System.Exception)
                {
                }
            }).Catch(err => { Debug.Log("Exception=" + err); });
        }
 
        static void UpdatePurchaseID(int pID)
        {
            PlayerPrefs.SetInt("purchase_id", pID);
        }

        static int GetPurchaseID()
        {
            // Returns -1 when no id has ever been stored.
            return PlayerPrefs.GetInt("purchase_id", -1);
        }
    }

    [Serializable]
    public class InputParams
    {
        public string ad_id;
        public string product_id;
        public string currency;
        public string language;
        public string provider;
        public int purchase_id;
        public string transaction_id;
        public string receipt;
    }

    [Serializable]
    public class RootObject
    {
         public Payload payload;
    }

    [Serializable]
    public class Payload
    {
         public bool success;
         public int purchase_id;
    }


}
