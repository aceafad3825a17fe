namespace Assets.Scripts.Api
{
    /// <summary>
    /// Every URL the game asks its server for, built from the "api_url" setting (Config). The
    /// method names keep the game's naming; the HTTP method is chosen by each caller (the name's
    /// get/post prefix does not say it).
    /// </summary>
    public static class RestApi
    {
        private static string Url(string path)
        {
            string baseUrl = Config.GetConfigString("api_url");
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";

            return baseUrl + path;
        }

        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }

        public static string getPlatform()
        {
            return "android";
        }

        #region Settings and error reports

        // GET, no auth
        public static string getAPI_BigConfiguration()
        {
            return Url("config");
        }

        // POST, no auth, plain-text body
        public static string getAPI_ReportError()
        {
            return Url("errors");
        }

        #endregion

        #region Accounts

        // POST, no auth, no body
        public static string getAPI_LoginGuest()
        {
            return Url("auth/guest");
        }

        // PUT logs in, POST signs up (a guest's avatar is kept unless newAvatar)
        public static string getAPI_welsanoUserLogin(bool newAvatar)
        {
            return Url("auth/email?new_avatar=" + Flag(newAvatar));
        }

        // PUT
        public static string getAPI_FbLoginUser()
        {
            return Url("auth/facebook");
        }

        // POST (a guest's avatar is kept unless newAvatar)
        public static string getAPI_FbRegisterUser(bool newAvatar)
        {
            return Url("auth/facebook?new_avatar=" + Flag(newAvatar));
        }

        // POST
        public static string getAPI_recoverPassword()
        {
            return Url("auth/recover");
        }

        // DELETE
        public static string getAPI_deleteAuth_Logout()
        {
            return Url("auth/logout");
        }

        // DELETE
        public static string getAPI_deleteAccountThisGame()
        {
            return Url("account/game");
        }

        // DELETE
        public static string getAPI_deleteAccountAllGames()
        {
            return Url("account");
        }

        // GET
        public static string getAPI_GetUserName(int avatarId)
        {
            return Url("avatars/" + avatarId + "/username");
        }

        // PUT; the new name travels in the body
        public static string postAPI_PostUpdateUserName(int avatarId, string username)
        {
            return Url("avatars/" + avatarId + "/username");
        }

        // DELETE
        public static string getAPI_deleteAvatarsCurrentCache()
        {
            return Url("avatars/current/cache");
        }

        #endregion

        #region Chapters

        // GET
        public static string getAPI_GetChapters()
        {
            return Url("chapters");
        }

        // PUT
        public static string getAPI_ChapterStart(int chapterId)
        {
            return Url("chapters/" + chapterId + "/start");
        }

        // PUT
        public static string getAPI_ChapterRestart(int chapterId)
        {
            return Url("chapters/" + chapterId + "/restart");
        }

        // PUT, body "" or { "inputs": { "1": text } }
        public static string getAPI_ChapterAnswer(int answer, bool animatedNpc)
        {
            return Url("chapters/current/answer/" + answer + "?animated=" + Flag(animatedNpc));
        }

        // GET
        public static string getAPI_GetChapterAssets()
        {
            return Url("chapters/current/assets");
        }

        // GET
        public static string getAPI_chapterSMSList(int npcId)
        {
            return Url("sms/" + npcId);
        }

        #endregion

        #region Dress-up

        // GET
        public static string getAPI_DressUp_ItemsAllShop()
        {
            return Url("dressup/items");
        }

        // GET
        public static string getAPI_DressUp_CategoriesAllShop()
        {
            return Url("dressup/categories");
        }

        // GET
        public static string getAPI_DressUp_ItemsAlreadyBuy()
        {
            return Url("dressup/owned");
        }

        // GET
        public static string getAPI_DressUp_GetItemAvatar()
        {
            return Url("dressup/avatar");
        }

        // PUT, body { bodies, dressup }
        public static string getAPI_DressUp_SaveDressup()
        {
            return Url("dressup/avatar");
        }

        // POST
        public static string getAPI_DressUp_BuyingItems(int itemId, bool isVideoWatched)
        {
            return Url("dressup/items/" + itemId + "/buy?video=" + Flag(isVideoWatched));
        }

        #endregion

        #region Bank

        // GET
        public static string getAPI_GetBankList()
        {
            return Url("bank");
        }

        // POST
        public static string getAPI_PurchaseIAP()
        {
            return Url("bank/purchase");
        }

        // POST
        public static string PostAPI_ReportIAP(string state)
        {
            return Url("bank/report/" + state);
        }

        #endregion

        #region Free rewards

        // GET
        public static string getAPI_checkRandomChest()
        {
            return Url("chests/random");
        }

        // GET
        public static string getAPI_openRandomChest()
        {
            return Url("chests/random/open");
        }

        // GET
        public static string getAPI_checkDailyReward()
        {
            return Url("chests/daily");
        }

        // GET
        public static string getAPI_openDailyReward(int avatarId, bool isVideoWatched)
        {
            return Url("avatars/" + avatarId + "/daily/open?video=" + Flag(isVideoWatched));
        }

        // GET
        public static string GetAPI_GetCalendarData(int avatarId)
        {
            return Url("avatars/" + avatarId + "/calendar");
        }

        // GET reads the timer, PUT opens the chest
        public static string GetAPI_GetCoinsChest(int avatarId)
        {
            return Url("avatars/" + avatarId + "/coins-chest");
        }

        // GET
        public static string GetAPI_AddPAForRewardedVideo()
        {
            return Url("rewards/video");
        }

        #endregion

        #region Support, pictures, promotion

        // GET, no auth
        public static string getAPI_GetFaqList()
        {
            return Url("faq");
        }

        // POST
        public static string postAPI_PostContactDetails()
        {
            return Url("contact");
        }

        // GET
        public static string getAPI_GetPictureList()
        {
            return Url("pictures");
        }

        // GET
        public static string getAPI_GetPromoteDetails()
        {
            return Url("promote");
        }

        // GET
        public static string getAPI_GetOurGames()
        {
            return Url("games");
        }

        #endregion
    }
}
