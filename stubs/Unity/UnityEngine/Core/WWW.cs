// Stand-in for UnityEngine.WWW: downloads with HttpClient (http/https) or reads the file (file://); isDone turns true on a later frame.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly int m_StartFrame;
        volatile bool m_Finished;
        byte[] m_Bytes;
        string m_Error;
        Texture2D m_Texture;

        public WWW(string url)
        {
            this.url = url;
            m_StartFrame = Time.frameCount;
            Task.Run(() => Download(url));
        }

        public string url { get; }

        // Done once the download ended and at least one frame has passed since the request.
        public bool isDone => m_Finished && Time.frameCount > m_StartFrame;
        public override bool keepWaiting => !isDone;
        /// <summary>
        /// Progress here is only 0 or 1, while Unity's WWW reports the fraction downloaded so far.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => isDone ? m_Error : null;
        public byte[] bytes => isDone && m_Bytes != null ? m_Bytes : new byte[0];
        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) m_Texture = Resources.LoadTexture(bytes, Path.GetFileNameWithoutExtension(url ?? ""));
                return m_Texture;
            }
        }

        // The sound is not decoded: a blank clip named after the file.
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
            => (AudioClip)SceneBuilder.CreateBlankAsset(typeof(AudioClip), Path.GetFileNameWithoutExtension(url ?? ""));

        async Task Download(string address)
        {
            try
            {
                if (address == null) throw new ArgumentNullException(nameof(url));
                if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    var path = Uri.UnescapeDataString(address.Substring("file://".Length));
                    m_Bytes = File.ReadAllBytes(path);
                }
                else if (!address.Contains("://") && File.Exists(address))
                {
                    m_Bytes = File.ReadAllBytes(address);
                }
                else
                {
                    using (var response = await s_Http.GetAsync(address).ConfigureAwait(false))
                    {
                        m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot resolve destination host" : e.Message;
                if (m_Bytes == null) m_Bytes = new byte[0];
            }
            finally { m_Finished = true; }
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's WWW aborts a download still running and
        /// frees its data.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    // The game only imports this namespace (for WWW's successor); nothing in it is called.
    internal static class NetworkingNamespace { }
}
