/*
 * Extension methods that let a key string call the global localization manager directly, each
 * passing the key and any configuration or source name straight through, with the name placed
 * first as the manager's methods expect.
 */
namespace Localization
{
	public static class MTFLocalizationManagerStringExtensions
	{
		public static bool Localize_TryGet<TSourceType>(this string key, string configurationName, out TSourceType result)
		{
			return MTFLocalizationGlobal.Manager.tryGet<TSourceType>(configurationName, key, out result);
		}

		public static bool Localize_TryGet(this string key, string configurationName, out string result)
		{
			return MTFLocalizationGlobal.Manager.tryGet(configurationName, key, out result);
		}

		/// <summary>
		/// Returns a string even in this generic form.
		/// </summary>
		public static string Localize_GetWithSource<TSourceType>(this string key, string source)
		{
			return MTFLocalizationGlobal.Manager.getWithSource<TSourceType>(source, key);
		}

		public static string Localize_GetWithSource(this string key, string source)
		{
			return MTFLocalizationGlobal.Manager.getWithSource(source, key);
		}

		/// <summary>
		/// Used by the localizer components, e.g. a font key calls Localize_Get&lt;Font&gt;().
		/// </summary>
		public static TSourceType Localize_Get<TSourceType>(this string key)
		{
			return MTFLocalizationGlobal.Manager.get<TSourceType>(key);
		}

		public static string Localize_Get(this string key)
		{
			return MTFLocalizationGlobal.Manager.get(key);
		}

		public static bool Localize_HasWithSource<TSourceType>(this string key, string source)
		{
			return MTFLocalizationGlobal.Manager.hasWithSource<TSourceType>(source, key);
		}

		public static bool Localize_Has<TSourceType>(this string key)
		{
			return MTFLocalizationGlobal.Manager.has<TSourceType>(key);
		}

		public static bool Localize_Has(this string key)
		{
			return MTFLocalizationGlobal.Manager.has(key);
		}
	}
}
