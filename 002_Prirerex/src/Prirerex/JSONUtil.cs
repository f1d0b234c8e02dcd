using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prirerex
{
	/// <summary>
	/// JSON for plain data classes: their public fields (and public properties) are read and written.
	/// </summary>
	public static class JSONUtil
	{
		/// <summary>
		/// prettyPrint indents the text; writeSpecialNumber writes NaN and Infinity as "NaN",
		/// "Infinity" and "-Infinity" instead of failing. Null on failure.
		/// </summary>
		public static string ToJson(object obj, bool prettyPrint, bool writeSpecialNumber)
		{
			try {
				JsonSerializerOptions options = MakeOptions(writeSpecialNumber);
				options.WriteIndented = prettyPrint;
				return JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), options);
			} catch (Exception e) {
				Log.Warning("ToJson Failure type:{0} e:{1}", obj == null ? "null" : obj.GetType().FullName, e.Message);
				return null;
			}
		}

		/// <summary>
		/// parseSpecialNumber reads "NaN", "Infinity" and "-Infinity" into floating point fields.
		/// The default of T (null for a class) when the text is not JSON of that shape.
		/// </summary>
		public static T ToObject<T>(string json, bool parseSpecialNumber)
		{
			try {
				return JsonSerializer.Deserialize<T>(json, MakeOptions(parseSpecialNumber));
			} catch (Exception e) {
				Log.Warning("ToObject Failure type:{0} e:{1}", typeof(T).FullName, e.Message);
				return default(T);
			}
		}

		private static JsonSerializerOptions MakeOptions(bool specialNumber)
		{
			JsonSerializerOptions options = new JsonSerializerOptions();
			options.IncludeFields = true;
			if (specialNumber) {
				options.NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals;
			}
			return options;
		}
	}
}
