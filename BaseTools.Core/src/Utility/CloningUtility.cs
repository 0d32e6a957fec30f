/*
 * Deep-copies an object by serializing it to JSON and back with Newtonsoft.Json, so only what the
 * serializer writes and reads survives.
 */
using Newtonsoft.Json;

namespace BaseTools.Core.Utility
{
	public static class CloningUtility
	{
		public static T FullClone<T>(this T obj)
		{
			var clonedString = JsonConvert.SerializeObject(obj);
			return JsonConvert.DeserializeObject<T>(clonedString);
		}
	}
}
