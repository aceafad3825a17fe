/*
 * Wraps a single message string in Payload under RootObject.
 */
using System;

namespace ChapterLikeResponse
{
	[Serializable]
	public class Payload
	{

		public string message;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
