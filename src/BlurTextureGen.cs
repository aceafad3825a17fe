/*
 * Makes a blurred, downsampled copy of a texture on the GPU with the "Hidden/FastBlur" shader. The
 * source is copied into a full-size render texture, then shrunk by 2^downsample per side through
 * shader pass 0. It is then blurred in blurIterations rounds of vertical and horizontal passes and
 * read back into a new Texture2D. Each pass writes into a fresh temporary render texture and
 * releases the one before, so only the latest one stays held.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Audio;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;

public class BlurTextureGen : MonoBehaviour {

	public enum BlurType {
		StandardGauss = 0,
		SgxGauss = 1,
	}

	[Range(0.0f, 2.0f)]
	public static int downsample = 1;
	public BlurType blurType = BlurType.StandardGauss;
	[Range(0.0f, 10.0f)]
	public float blurSize = 3.0f;
	[Range(1, 4)]
	public int blurIterations = 2;


	public Texture2D GenerateBlurredTexture(Texture2D texRef) {

		Material material = new Material( Shader.Find("Hidden/FastBlur") );
		material.hideFlags = HideFlags.DontSave;

		RenderTexture renderTexture = new RenderTexture(texRef.width, texRef.height, 0);
		RenderTexture.active = renderTexture;
		Graphics.Blit(texRef, renderTexture);

		// This is 1/2^downsample. With downsample 1 it is 0.5, so the default blurSize of 3 gives
		// a first offset of ±1.5.
		float widthMod = 1.0f / (1.0f * (1<<downsample) );

		material.SetVector ("_Parameter", new Vector4 (blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f) );
		renderTexture.filterMode = FilterMode.Bilinear;

		// The right shift halves each side once per downsample step; for example, 1024 >> 1 = 512.
		int rtW = (renderTexture.width >> downsample );
		int rtH = (renderTexture.height >> downsample ) ;

		// downsample
		RenderTexture rt = RenderTexture.GetTemporary (rtW, rtH, 0, renderTexture.format);
		rt.filterMode = FilterMode.Bilinear;
		Graphics.Blit (renderTexture, rt, material, 0);

		// The offset chooses a pair of shader passes: passes 1 and 2 for StandardGauss, 3 and 4
		// for SgxGauss.
		var passOffs = blurType == BlurType.StandardGauss ? 0 : 2;

		for(int i = 0; i < blurIterations; i++) {

			// Each round widens the spread by one more unit. With blurSize 3 and downsample 1, the
			// offsets are ±1.5 and then ±2.5.
			float iterationOffs = (i*1.0f);
			material.SetVector ("_Parameter", new Vector4 (blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs, 0.0f, 0.0f));

			// vertical blur
			RenderTexture rt2 = RenderTexture.GetTemporary (rtW, rtH, 0, renderTexture.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (rt, rt2, material, 1 + passOffs);
			RenderTexture.ReleaseTemporary (rt);
			rt = rt2;

			// horizontal blur

			rt2 = RenderTexture.GetTemporary (rtW, rtH, 0, renderTexture.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (rt, rt2, material, 2 + passOffs);
			RenderTexture.ReleaseTemporary (rt);
			rt = rt2;
		}
				
		// The result has the downsampled size, RGBA32 format and mipmaps, and the caller owns it.
		Texture2D result = new Texture2D (rt.width, rt.height, TextureFormat.RGBA32, true);
		// ReadPixels copies from the active render texture, so rt has to be made active first. The
		// active texture is cleared afterwards.
		RenderTexture.active = rt;
		result.ReadPixels (new Rect (0.0f, 0.0f, rt.width, rt.height), 0, 0, false);
		result.Apply ();
		RenderTexture.active = null;


		// The temporary texture goes back to the pool, and the texture and material created by
		// this method are destroyed.
		RenderTexture.ReleaseTemporary(rt);
		Destroy (renderTexture);
		Destroy (material);

		return result;

	}




}
