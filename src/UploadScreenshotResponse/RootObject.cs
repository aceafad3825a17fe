/*
 * Upload response root adding the url-bearing Payload to BaseRootObject's fields.
 */
using UnityEngine;
using poco;

namespace UploadScreenshotResponse
{
	[System.Serializable]
	public class RootObject : BaseRootObject
	{
		//	non-params
		public Payload payload;
	}
}
