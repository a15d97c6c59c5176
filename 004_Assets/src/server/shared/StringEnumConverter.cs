/*
 * Project-namespaced subclass of Newtonsoft's StringEnumConverter that writes enums as their
 * names.
 */
using Newtonsoft.Json;
using FixMath.NET;

namespace DalleNia
{
	public class StringEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
	{
	}
}
