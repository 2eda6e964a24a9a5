using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PtxUtils
{
	/// <summary>
	/// A string-valued enumeration whose values are the static <c>Enum&lt;T&gt;</c> fields of T.
	/// It is a struct, so a field that was never set reads as <see cref="Null"/> (a null value).
	/// Values compare by their string; XmlSerializer writes the string as the element's text
	/// (a null value as an element marked xsi:nil).
	/// Once <see cref="SetDefault"/> has named a default for T, a value built from a string that
	/// is none of T's values becomes that default.
	/// </summary>
	public struct Enum<T> : IEquatable<Enum<T>>, IXmlSerializable where T : EnumType
	{
		private static readonly ConcurrentDictionary<Type, string> defaults = new ConcurrentDictionary<Type, string>();
		private static HashSet<string> knownValues;
		private static bool knownNull;

		private readonly string value;

		/// <summary>
		/// Creates a value from its string; null is allowed.
		/// </summary>
		public Enum(string value)
		{
			// T's static fields must exist before the value is checked against them; while T's own
			// static constructor runs (where its values are made) this returns at once.
			RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
			if (defaults.TryGetValue(typeof(T), out string dflt) && !IsKnown(value))
				value = dflt;
			this.value = value;
		}

		/// <summary>
		/// The value that stands for no value (its string is null); a field never set equals it.
		/// </summary>
		public static Enum<T> Null => default(Enum<T>);

		/// <summary>
		/// The string of this value (null for <see cref="Null"/>).
		/// </summary>
		public string InternalValue => value;

		/// <summary>
		/// Names the default value of T: a string that is none of T's values reads as this one.
		/// Called from T's static constructor once its values exist.
		/// </summary>
		public static void SetDefault(string defaultValue)
		{
			defaults[typeof(T)] = defaultValue;
		}

		/// <summary>
		/// True when the value is one of the static Enum fields of T.
		/// </summary>
		public static bool IsKnownValue(Enum<T> enumValue)
		{
			RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
			return IsKnown(enumValue.value);
		}

		private static bool IsKnown(string str)
		{
			// Only called once T's static constructor has made all its values (from a constructor
			// after SetDefault, or from IsKnownValue), so the set is complete when first built.
			if (knownValues == null)
			{
				var known = new HashSet<string>(StringComparer.Ordinal);
				bool hasNull = false;
				foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (field.FieldType != typeof(Enum<T>))
						continue;
					string fieldValue = ((Enum<T>)field.GetValue(null)).value;
					if (fieldValue == null)
						hasNull = true;
					else
						known.Add(fieldValue);
				}
				knownNull = hasNull;
				knownValues = known;
			}
			return str == null ? knownNull : knownValues.Contains(str);
		}

		/// <summary>
		/// The string of the value, or "" for <see cref="Null"/>.
		/// </summary>
		public override string ToString()
		{
			return value ?? "";
		}

		/// <summary>
		/// True when both hold the same string.
		/// </summary>
		public bool Equals(Enum<T> other)
		{
			return string.Equals(value, other.value, StringComparison.Ordinal);
		}

		/// <summary>
		/// True when obj is an Enum of T with the same string.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Enum<T> other && Equals(other);
		}

		/// <summary>
		/// Hash of the string.
		/// </summary>
		public override int GetHashCode()
		{
			return value == null ? 0 : StringComparer.Ordinal.GetHashCode(value);
		}

		/// <summary>
		/// True when both hold the same string.
		/// </summary>
		public static bool operator ==(Enum<T> a, Enum<T> b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// True when the strings differ.
		/// </summary>
		public static bool operator !=(Enum<T> a, Enum<T> b)
		{
			return !a.Equals(b);
		}

		#region IXmlSerializable
		/// <summary>
		/// No schema is given.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the element's text as the value; an element marked xsi:nil reads as Null.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			bool isNil = reader.GetAttribute("nil", XmlSchema.InstanceNamespace) == "true";
			string text = reader.ReadElementContentAsString();
			this = isNil ? Null : new Enum<T>(text);
		}

		/// <summary>
		/// Writes the value as the element's text; Null as an element marked xsi:nil.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (value == null)
				writer.WriteAttributeString("xsi", "nil", XmlSchema.InstanceNamespace, "true");
			else
				writer.WriteString(value);
		}
		#endregion
	}
}
