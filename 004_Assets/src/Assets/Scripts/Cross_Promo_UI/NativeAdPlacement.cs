using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SOLVEDEX
{
	// A placement's ads as the news-flash SDK describes them: {"placement": name, "ads": [NativeAd, ...]}.
	public class NativeAdPlacement
	{
		private List<NativeAd> ads = new List<NativeAd>();

		public NativeAdPlacement(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}

			JObject data = JObject.Parse(json);
			string placement = (string)data["placement"];
			foreach (JToken ad in (data["ads"] as JArray) ?? new JArray())
			{
				NativeAd nativeAd = ad.ToObject<NativeAd>();
				nativeAd.placementName = nativeAd.placementName ?? placement;
				ads.Add(nativeAd);
			}
		}

		public List<NativeAd> getAds()
		{
			return ads;
		}
	}
}
