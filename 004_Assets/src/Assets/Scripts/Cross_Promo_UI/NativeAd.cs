using System;

namespace SOLVEDEX
{
	[Serializable]
	public class NativeAd
	{
		public int id;
		public string placementName;
		public string title;
		public string description;
		public string action;
		public string mainImagePath;
		public string iconImagePath;
	}
}
