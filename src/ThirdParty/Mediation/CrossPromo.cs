using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano;
using Welsano.Helpers;
using UnityEngine;

namespace ThirdParty.Mediation
{
    /// <summary>
    /// Fetches the studio's promoted game for the cross-promotion placements and puts its pictures
    /// in the asset cache, under the keys the promotion banner of the chapter list uses too.
    /// Failures stay quiet: a missing cross-promotion only leaves its place empty.
    /// </summary>
    internal static class CrossPromo
    {
        public static string BackgroundKey(ChaptersGroupResponse.Item item)
        {
            return "promote_ui_back_" + Path.GetFileName(item.asset.src);
        }

        public static string LogoKey(ChaptersGroupResponse.Item item)
        {
            return "promote_ui_logo_" + Path.GetFileName(item.logo);
        }

        /// <summary>
        /// Calls done with the promoted game once its pictures are cached, or with null when
        /// there is nothing to show.
        /// </summary>
        public static void LoadPromotion(Action<ChaptersGroupResponse.Item> done)
        {
            if (!GameManager.Instance.getGameData().IsUserLoggedIn())
            {
                done(null);
                return;
            }

            var request = new CSRequestHelper
            {
                Uri = RestApi.getAPI_GetPromoteDetails(),
                Method = "GET",
                Headers = GameManager.Instance.getGameData().buildAuthDict(),
            };

            ClientServerManager.SendServerCall<string>(request, (response) =>
            {
                var rootObject = JsonUtility.FromJson<PromoteWelsanoGames.RootObject>(response);

                if (GameManager.Instance.Response_IsLoggedOut(rootObject) || GameManager.Instance.Response_HasErrors(rootObject))
                {
                    done(null);
                    return;
                }

                var item = rootObject.payload.item;
                if (string.IsNullOrEmpty(item.asset.src))
                {
                    done(null);
                    return;
                }

                var assets = new Dictionary<string, Asset>
                {
                    { BackgroundKey(item), new Asset { srcUrl = item.asset.src } },
                };
                if (!string.IsNullOrEmpty(item.logo))
                {
                    assets.Add(LogoKey(item), new Asset { srcUrl = item.logo });
                }

                AssetCache.Instance.EnqueueResAndWait(assets, (success) =>
                {
                    done(success ? item : null);
                });
            }, false);
        }
    }
}
