using System;
using System.Collections;
using System.IO;
using ThirdParty.Analytics;
using UnityEngine;

/// <summary>
/// Saves what the screen shows as a PNG under persistentDataPath/Screenshots. The picture is
/// taken at the end of the frame, after the panels hidden by the caller are gone from it.
/// </summary>
public class TakeScreenshot : MonoBehaviour
{
    private const string FOLDER = "Screenshots";

    private bool isCapturing;

    /// <summary>
    /// Full path of the last saved screenshot, empty before the first one.
    /// </summary>
    public string LastCapturePath { get; private set; }

    public void Capture()
    {
        // One capture at a time; a second tap in the same frame is ignored.
        if (isCapturing)
            return;

        isCapturing = true;
        StartCoroutine(CaptureAtEndOfFrame());
    }

    private IEnumerator CaptureAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();

        Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture();
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, FOLDER);
            Directory.CreateDirectory(folder);

            string path = Path.Combine(folder, "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
            File.WriteAllBytes(path, texture.EncodeToPNG());

            LastCapturePath = path;
            Debug.Log("Screenshot saved: " + path);

            AnalyticsManager.Instance.TrackContentEvent("screenshot", string.Empty);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        finally
        {
            Destroy(texture);
            isCapturing = false;
        }
    }
}
