using Newtonsoft.Json.Linq;

namespace Paratext.Data
{
	/// <summary>
	/// Reads values out of JSON objects.
	/// </summary>
	public static class JsonServices
	{
		/// <summary>
		/// The string value of <paramref name="key"/> in <paramref name="json"/>;
		/// <paramref name="defaultValue"/> when the key is missing or null.
		/// </summary>
		public static string GetString(JObject json, string key, string defaultValue)
		{
			JToken token = json[key];
			return token == null || token.Type == JTokenType.Null ? defaultValue : (string)token;
		}
	}
}
