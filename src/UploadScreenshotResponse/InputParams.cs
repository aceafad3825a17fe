namespace UploadScreenshotResponse
{
	public class InputParams
	{
		//	Params used for uploading screenshot
		public string image;
	}
}
