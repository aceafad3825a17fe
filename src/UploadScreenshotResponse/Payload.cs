/*
 * Serializable payload of a screenshot upload response, holding one url string.
 */
using UnityEngine;

namespace UploadScreenshotResponse
{
	[System.Serializable]
	public class Payload
	{
		public string url;
	}
}
