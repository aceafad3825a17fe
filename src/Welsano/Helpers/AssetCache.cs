/*
 * Caches remote files in the res2 folder under persistentDataPath and keeps a key-to-file index in
 * memory and in a JSON file in that folder. EnqueueResAndWait checks each requested key against
 * the index, the disk and the bundled streaming assets. It starts a LoadResourceRemote coroutine
 * only for what is missing and groups those coroutines in an ActionSet under a batch id, so finish
 * and progress callbacks are tied to the batch. LoadImage, LoadSprite, PlayAudio and
 * GetDictionaryForJSON then read through the index, and LoadSprite also keeps its sprites in
 * memory until they go unused for five minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Welsano.Audio;
using UnityEngine;
using Assets.Scripts.Helpers;

namespace Welsano.Helpers
{
    /// <summary>
    /// Bookkeeping for one batch: count is the downloads still pending, allCnt the downloads
    /// started, progressCnt those finished and errorCount the failed ones; the batch closes when
    /// count returns to zero.
    /// </summary>
    class ActionSet {
        public System.Action<bool> finishEvent;
        public System.Action<string, int, int> progressEvent;
        public int count, progressCnt, allCnt, errorCount;

        public ActionSet() {
            count = 0;
            progressCnt = 0;
            progressEvent = null;
            finishEvent = null;
        }

        /// <summary>
        /// Called once per finished download, successful or not, moving one item from pending to
        /// done.
        /// </summary>
        public void Consume() {
            count--;
            progressCnt++;
        }
    }

    /// <summary>
    /// Describes one requested download; an empty forceLocalFileName means the file name part of
    /// srcUrl is used on disk.
    /// </summary>
    public class Asset
    {
        public string srcUrl;
        public string forceLocalFileName = string.Empty;
        public DateTime timeCreated;
        public bool isExpirable;
    }
    /// <summary>
    /// One index entry, serialized into the cached_files JSON; isAsStreamingAsset marks files read
    /// from the app's StreamingAssets instead of res2.
    /// </summary>
    public class LocalAsset
    {
        public string fileName;
        public DateTime timeCreated;
        public bool isExpirable;
        public bool isAsStreamingAsset;
    }

    public class SpriteElement
    {
        public Sprite sprite;
        /// <summary>
        /// Holds the last time the sprite was handed out, which ClearOldSprites compares against.
        /// </summary>
        public DateTime dt = DateTime.Now;
    }

    public class AssetCache : MonoBehaviour
    {
        /// <summary>
        /// Appended directly to persistentDataPath, so the index file lives inside the same res2
        /// folder that ClearAllCache empties.
        /// </summary>
        static readonly string itemsDictFileName = "/res2/cached_files";

        /// <summary>
        /// Open batches keyed by the id from globalSetCnt; an entry is removed when its batch
        /// finishes.
        /// </summary>
        private Dictionary<int, ActionSet> actionDict = new Dictionary<int, ActionSet>();

        private Dictionary<string, LocalAsset> items = new Dictionary<string, LocalAsset>();
        private Dictionary<string, SpriteElement> sprites = new Dictionary<string, SpriteElement>();
        private readonly int EXPIRY_HOURS = 24;
        public static AssetCache Instance;
        private AssetCache()
        {
            Instance = this;
        }

        private void Awake()
        {
            Instance = this;
            LoadDB();
        }

        #region Cleaning

        /// <summary>
        /// Destroys each cached sprite and its texture whose last use is more than five minutes
        /// ago; keys are gathered first because a Dictionary cannot be changed while it is
        /// enumerated.
        /// </summary>
        private void ClearOldSprites()
        {
            DateTime dt = DateTime.Now.AddMinutes(-5);
            List<String> arr = new List<string>();
            foreach (KeyValuePair<string, SpriteElement> kv in sprites)
            {
                SpriteElement el = kv.Value;
                if (el.dt.CompareTo(dt) < 0)
                {
                    arr.Add(kv.Key);
                }
            }

            foreach (string s in arr)
            {
                SpriteElement el = sprites[s];
                Destroy(el.sprite.texture);
                Destroy(el.sprite);
                el.sprite = null;
                sprites.Remove(s);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// A hit refreshes the entry's last-use time before the sweep, so the returned sprite
        /// survives it; a miss builds a sprite from LoadImage with a centred pivot. Every path runs
        /// the sweep, so any call may destroy other sprites. Returns null when the key has no
        /// readable file.
        /// </summary>
        public Sprite LoadSprite(string key)
        {
            if (sprites.ContainsKey(key))
            {
                SpriteElement el;
                sprites.TryGetValue(key, out el);
                el.dt = DateTime.Now;
                ClearOldSprites();
                return el.sprite;
            }
            else
            {
                Texture2D tex = Instance.LoadImage(key);
                if (tex != null)
                {
                    SpriteElement el = new SpriteElement();
                    Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    el.sprite = sp;
                    sprites.Add(key, el);

                    ClearOldSprites();

                    return sp;
                }
                else
                {
                    ClearOldSprites();
                    return null;
                }
            }
        }

        bool IsFileExistingOnDisk(string fileName) {
            string localPath = BuildLocalPathForExisting(fileName);
            return File.Exists(localPath);
        }

        /// <summary>
        /// Returns a new Texture2D on each call, loaded from StreamingAssets or from res2 depending
        /// on the index entry, or null when the key is not indexed or its res2 file is gone.
        /// Texture2D.LoadImage replaces the 1x1 size with the image's own.
        /// </summary>
        public Texture2D LoadImage(string key)
        {
            LocalAsset local = GetValue(key);
            if (local != null)
            {
                if (local.isAsStreamingAsset)
                {
                    byte[] data = BetterStreamingAssets.ReadAllBytes(local.fileName);
                    Texture2D tex = new Texture2D(1, 1);
                    tex.LoadImage(data);
                    return tex;
                }
                else
                {
                    string fileName = GetValue(key).fileName;

                    string localPath = BuildLocalPathForExisting(fileName);

                    if (File.Exists(localPath))
                    {
                        byte[] data = File.ReadAllBytes(localPath);
                        Texture2D tex = new Texture2D(1, 1);
                        tex.LoadImage(data);
                        return tex;
                    }
                }
            }

            return null;

        }

        public void PlayAudio(string key)
        {
            StartCoroutine(PlayAudioCoroutine(key));
        }

        /// <summary>
        /// The key must be in the index, otherwise GetValue returns null and reading fileName
        /// throws; a missing file gives null.
        /// </summary>
        public Dictionary<string, string> GetDictionaryForJSON(string key)
        {
            string localPath = BuildLocalPathForExisting(GetValue(key).fileName);
            if (File.Exists(localPath))
            {
                string jsonString = File.ReadAllText(localPath);
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
            }
            return null;
        }

        /// <summary>
        /// Same precondition as above; the entry is dropped only when the file existed, and only in
        /// memory until the next SaveDB.
        /// </summary>
        public void DeleteAsset(string key)
        {
            string localPath = BuildLocalPathForExisting(GetValue(key).fileName);
            if (File.Exists(localPath))
            {
                File.Delete(localPath);
                items.Remove(key);
            }
        }

        /// <summary>
        /// Deletes every file directly in res2, the index file included, then empties the in-memory
        /// index and destroys all cached sprites.
        /// </summary>
        public void ClearAllCache()
        {
            string path = Application.persistentDataPath + "/res2/";

            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }

            items.Clear();
            foreach (SpriteElement el in sprites.Values)
            {
                Destroy(el.sprite.texture);
                Destroy(el.sprite);
            }
            sprites.Clear();
        }

        /// <summary>
        /// Wraps one request in a single-entry dictionary so it goes through the same batch path.
        /// </summary>
        public void EnqueueOneResAndWait(string key, string srcUrl, Action<bool> finishEvent, bool isExpirable = false, string forceLocalFileName = "")
        {
            Asset sMyStruct = new Asset { isExpirable = isExpirable, srcUrl = srcUrl, timeCreated = DateTime.Now, forceLocalFileName = forceLocalFileName };

            Dictionary<string, Asset> addr;
            Dictionary<string, Asset> dict = new Dictionary<string, Asset>();
            dict.Add(key, sMyStruct);
            addr = dict;

            EnqueueResAndWait(addr, finishEvent);
        }

        /// <summary>
        /// Static, so batch ids stay distinct across instances; the first batch gets id 1.
        /// </summary>
        static int globalSetCnt = 0;
        public void EnqueueResAndWait(Dictionary<string, Asset> files, Action<bool> finishEvent, Action<string, int, int> progressEvent = null)
        {
            var actionSet = new ActionSet();

            AssetCache.globalSetCnt++;
            int id = AssetCache.globalSetCnt;

            actionSet.finishEvent = finishEvent;
            actionSet.progressEvent = progressEvent;
            actionDict.Add(id, actionSet);

            foreach (KeyValuePair<string, Asset> kvp in files)
            {
                string localFileName = BuildLocalFileName(kvp.Value.srcUrl, kvp.Value.forceLocalFileName);

                // A key is fetched again when it has no valid entry (missing or expired) or when
                // its file is not in res2.
                if (!HasUpdatedValue(kvp.Key) || !IsFileExistingOnDisk(localFileName))
                {
                    Debug.Log("File name at AssetCache.EnqueueResAndWait is: " + localFileName + " for key: " + kvp.Key);
                    bool isAccesible = false;
                    try
                    {
                        if (!String.IsNullOrEmpty(localFileName))
                        {
                            // An exception from the streaming-asset check is logged and treated as
                            // not present, so the item is downloaded instead.
                            isAccesible = BetterStreamingAssets.FileExists(localFileName);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log("BetterStreamingAssets.FileExists crashed on this parameter: " + localFileName + " for key: " + kvp.Key);
                    }

                    if (!String.IsNullOrEmpty(localFileName) && isAccesible)
                    {
                        if (!HasUpdatedValue(kvp.Key))
                        {
                            // Only set when there is no current entry; an expired one is replaced.
                            items[kvp.Key] = new LocalAsset() { fileName = localFileName, isExpirable = false, timeCreated = DateTime.Now, isAsStreamingAsset = true };
                        }
                    }
                    else
                    {
                        //error -> not existing image
                        if (kvp.Value.srcUrl.Length == 0)
                        {
                            Debug.Log("error -> not existing image: " + kvp.Key);
                        }
                        // Example: of three keys, one already cached, one bundled and one that
                        // must be downloaded, only the last counts, giving count 1 and allCnt 1.
                        actionSet.count++;
                        actionSet.allCnt++;
                        if (kvp.Value.srcUrl.Length == 0)
                        {
                            Debug.Log("ZERO resource: " + kvp.Key);
                        }
                        StartCoroutine(LoadResourceRemote(id, kvp.Key, kvp.Value.srcUrl, kvp.Value.forceLocalFileName, kvp.Value.isExpirable));
                    }
                }
            }

            // Reported before any download finishes, so a listener sees 0 of allCnt first.
            if (progressEvent != null)
            {
                progressEvent(string.Empty, 0, actionSet.allCnt);
            }

            // With nothing to download the batch finishes right away; errorCount is still 0 here,
            // so the callback gets true.
            if (actionSet.count == 0)
            {
                actionDict.Remove(id);
                finishEvent(actionSet.errorCount == 0);
            }
        }

        /// <summary>
        /// Path.GetFileName keeps only the text after the last slash of the URL.
        /// </summary>
        private string BuildLocalFileName(string url, string forceLocalName) {
            return string.IsNullOrEmpty(forceLocalName) ? Path.GetFileName(url) : forceLocalName;
        }

        private string BuildLocalPathForExisting(string filename) {
            return Application.persistentDataPath + "/res2/" + filename;
        }

        /// <summary>
        /// Saves the download under its local name, updates the index and saves it, then closes the
        /// batch when its last pending item finishes. A write failure shows the disk-full message,
        /// counts as an error of the batch and leaves the item out of the index.
        /// </summary>
        System.Collections.Generic.IEnumerator<WWW> LoadResourceRemote(int id, string key, string imageUrl, string forceLocalFileName, bool _isExpirable)
        {
            string localFileName = BuildLocalFileName(imageUrl, forceLocalFileName);

            WWW www = new WWW(imageUrl);
            yield return www;
            if (String.IsNullOrEmpty(www.error))
            {
                bool written = true;
                try {
                    File.WriteAllBytes(BuildLocalPathForExisting(localFileName), www.bytes);
                } catch(Exception e) {
                    written = false;
                    ErrorReporting.ShowDiskFullErrorMessage();
                }

                ActionSet actionSet;
                // The batch is still present because it is removed only when its count reaches
                // zero.
                actionDict.TryGetValue(id, out actionSet);

                actionSet.Consume();
                if (!written) actionSet.errorCount++;

                if (actionSet.progressEvent != null)
                {
                    actionSet.progressEvent(imageUrl, actionSet.progressCnt, actionSet.allCnt);
                }

                //save to items dictionary and save it to disk
                if (items.ContainsKey(key))
                {
                    items.Remove(key);
                }
                if (written) items.Add(key, new LocalAsset() { fileName = localFileName, isExpirable = _isExpirable, timeCreated = DateTime.Now });

                // The index is saved after every successful download, not once per batch.
                SaveDB();

                if (actionSet.count == 0)
                {
                    actionDict.Remove(id);
                    actionSet.finishEvent(actionSet.errorCount == 0);
                }

            }
            else
            {
                // A failed download leaves the index and the disk untouched and, if it was the
                // last pending item, closes the batch with false.
                ActionSet actionSet;
                actionDict.TryGetValue(id, out actionSet);
                actionSet.Consume();
                actionSet.errorCount++;

                Debug.Log("Error loading url: " + imageUrl);

                if (actionSet.count == 0)
                {
                    actionDict.Remove(id);
                    actionSet.finishEvent(false);
                }
            }
            www.Dispose();
        }

        IEnumerator<WWW> PlayAudioCoroutine(string key)
        {

            string fileLocal = GetValue(key).fileName;
            // A streaming asset is read from the StreamingAssets folder (already a URL on Android);
            // any other file by the file name part of its stored name from the res2 folder.
            string fileName = GetValue(key).isAsStreamingAsset ? Application.streamingAssetsPath + "/" + fileLocal : "file://" + Application.persistentDataPath + "/res2/" + Path.GetFileName(fileLocal);
            // Adds the scheme when streamingAssetsPath is a plain path, since WWW needs a URL.
            if (!fileName.Contains("://")) fileName = "file://" + fileName;
            using (WWW www = new WWW(fileName))
            {
                yield return www;

                if (String.IsNullOrEmpty(www.error))
                {
                    // The clip is decoded as MPEG audio and handed to AudioManager only when
                    // loading succeeded; a load error plays nothing and is not reported.
                    AudioManager.Instance.PlayExtraSoundClip(www.GetAudioClip(false, false, AudioType.MPEG));
                }
            }


        }

        #endregion

        #region DataBase

        LocalAsset GetValue(string key)
        {
            LocalAsset ret;
            items.TryGetValue(key, out ret);
            return ret;
        }

        /// <summary>
        /// True when the key has an entry that is either not expirable or younger than
        /// EXPIRY_HOURS; for example, an expirable entry made 25 hours ago returns false and is
        /// fetched again.
        /// </summary>
        bool HasUpdatedValue(string key)
        {
            LocalAsset ret;
            items.TryGetValue(key, out ret);
            if (ret != null)
            {
                if ((!ret.isExpirable) || (ret.isExpirable && (DateTime.Now - ret.timeCreated).TotalHours < EXPIRY_HOURS))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the whole index as one JSON line, creating res2 first if needed.
        /// </summary>
        void SaveDB()
        {
            string jsonString = JsonConvert.SerializeObject(items, Formatting.None);

            Directory.CreateDirectory(Application.persistentDataPath + "/res2");
            using (StreamWriter writer = new StreamWriter(File.Open(Application.persistentDataPath + itemsDictFileName, FileMode.OpenOrCreate)))
            {
                writer.WriteLine(jsonString);
            }
        }

        /// <summary>
        /// Reads the first line back as the index; if the file is missing or cannot be parsed, the
        /// exception is swallowed and the empty dictionary from the field initializer stays.
        /// </summary>
        void LoadDB()
        {
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/res2");
                using (StreamReader reader = new StreamReader(File.OpenRead(Application.persistentDataPath + itemsDictFileName)))
                {
                    string json = reader.ReadLine();
                    items = JsonConvert.DeserializeObject<Dictionary<string, LocalAsset>>(json);
                }
            }
            catch (Exception e)
            {
            }
        }
        #endregion
    }
}
