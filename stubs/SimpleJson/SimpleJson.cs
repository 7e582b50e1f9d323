// Stands in for the rest of the single-file simple-json library (namespace SimpleJson) that the SDK calls:
// JsonObject, JsonArray, the static SimpleJson class and PocoJsonSerializerStrategy. Reading and writing go
// through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString()
		{
			return SimpleJson.SerializeObject(this);
		}
	}

	public class JsonArray : List<object>
	{
		public override string ToString()
		{
			return SimpleJson.SerializeObject(this);
		}
	}

	public static class SimpleJson
	{
		private static readonly PocoJsonSerializerStrategy pocoStrategy = new PocoJsonSerializerStrategy();

		public static PocoJsonSerializerStrategy PocoJsonSerializerStrategy { get { return pocoStrategy; } }

		public static string SerializeObject(object json)
		{
			var stream = new MemoryStream();
			using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(writer, json);
			return System.Text.Encoding.UTF8.GetString(stream.ToArray());
		}

		private static void Write(Utf8JsonWriter writer, object value)
		{
			object output;
			// DateTime, Guid and Uri match none of these cases and fall through to the poco
			// strategy, which writes their public properties as an object, where simple-json
			// writes them as strings; a value that nothing matches throws here, where
			// simple-json's SerializeObject returns null.
			if (value == null) writer.WriteNullValue();
			else if (value is string || value is char) writer.WriteStringValue(value.ToString());
			else if (value is bool) writer.WriteBooleanValue((bool)value);
			else if (value is Enum || value is int || value is long || value is short || value is sbyte || value is byte || value is ushort || value is uint) writer.WriteNumberValue(Convert.ToInt64(value));
			else if (value is ulong) writer.WriteNumberValue((ulong)value);
			else if (value is float) writer.WriteNumberValue((float)value);
			else if (value is double || value is decimal) writer.WriteNumberValue(Convert.ToDouble(value));
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (var item in (IEnumerable)value)
					Write(writer, item);
				writer.WriteEndArray();
			}
			else if (pocoStrategy.TrySerializeNonPrimitiveObject(value, out output)) Write(writer, output);
			else throw new ArgumentException("Cannot serialize " + value.GetType());
		}

		/// <summary>
		/// Objects become JsonObject, arrays JsonArray, whole numbers long and other numbers double.
		/// </summary>
		public static object DeserializeObject(string json)
		{
			// Malformed text throws JsonException from System.Text.Json here, where simple-json
			// throws SerializationException.
			using (var document = JsonDocument.Parse(json))
				return Read(document.RootElement);
		}

		public static T DeserializeObject<T>(string json)
		{
			return (T)pocoStrategy.DeserializeObject(DeserializeObject(json), typeof(T));
		}

		private static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new JsonObject();
					foreach (var property in element.EnumerateObject())
						obj[property.Name] = Read(property.Value);
					return obj;
				case JsonValueKind.Array:
					var array = new JsonArray();
					foreach (var item in element.EnumerateArray())
						array.Add(Read(item));
					return array;
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole)) return whole;
					return element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}

	/// <summary>
	/// Maps parsed JSON onto a type's public fields and properties (by exact name), and objects onto JsonObject.
	/// </summary>
	public class PocoJsonSerializerStrategy : IJsonSerializerStrategy
	{
		public virtual bool TrySerializeNonPrimitiveObject(object input, out object output)
		{
			var json = new JsonObject();
			foreach (var field in input.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				json[field.Name] = field.GetValue(input);
			foreach (var property in input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (property.CanRead && property.GetIndexParameters().Length == 0)
					json[property.Name] = property.GetValue(input, null);
			output = json;
			return true;
		}

		public virtual object DeserializeObject(object value, Type type)
		{
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null) return DeserializeObject(value, underlying);
			if (type.IsEnum) return Enum.ToObject(type, value is string ? Enum.Parse(type, (string)value) : value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);

			var array = value as JsonArray;
			if (array != null && type.IsArray)
			{
				var result = Array.CreateInstance(type.GetElementType(), array.Count);
				for (int i = 0; i < array.Count; i++)
					result.SetValue(DeserializeObject(array[i], type.GetElementType()), i);
				return result;
			}
			if (array != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in array)
					list.Add(DeserializeObject(item, type.GetGenericArguments()[0]));
				return list;
			}

			var obj = value as JsonObject;
			// A string aimed at a Guid field reaches this point, because Guid is not IConvertible,
			// and throws here, where simple-json parses it into a Guid.
			if (obj == null) throw new InvalidCastException("Cannot map " + value.GetType() + " onto " + type);
			var instance = Activator.CreateInstance(type);
			foreach (var pair in obj)
			{
				var field = type.GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				var property = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null) field.SetValue(instance, DeserializeObject(pair.Value, field.FieldType));
				else if (property != null && property.CanWrite) property.SetValue(instance, DeserializeObject(pair.Value, property.PropertyType), null);
			}
			return instance;
		}
	}
}
