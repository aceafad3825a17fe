using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves what the screen shows as a PNG under persistentDataPath/Screenshots. The picture is
/// taken at the end of the frame, after the panels hidden by the caller are gone from it.
/// </summary>
public class TakeScreenshot : MonoBehaviour
{
    private const string FOLDER = "Screenshots";

    public void Capture()
    {
        StartCoroutine(CaptureAtEndOfFrame());
    }

    private IEnumerator CaptureAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();

        Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture();
        string folder = Path.Combine(Application.persistentDataPath, FOLDER);
        Directory.CreateDirectory(folder);

        string path = Path.Combine(folder, "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
        File.WriteAllBytes(path, texture.EncodeToPNG());
        Debug.Log("Screenshot saved: " + path);

        Destroy(texture);
    }
}
