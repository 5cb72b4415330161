using System;
using System.Collections.Generic;

namespace System.IO.BACnet
{
	/// <summary>
	/// Raw BACnet data value
	/// </summary>
	public struct BacnetValue
	{
		/// <summary>
		/// Application tag
		/// </summary>
		public BacnetApplicationTags Tag;
		/// <summary>
		/// Raw value object
		/// </summary>
		public object Value;

		/// <summary>
		/// Create a BACnet data value with the specified type and value
		/// </summary>
		/// <param name="tag">Application tag</param>
		/// <param name="value">Raw value object</param>
		public BacnetValue(BacnetApplicationTags tag, object value)
		{
			Tag = tag;
			Value = value;
		}

		/// <summary>
		/// Create a BACnet data value with the specified type and value
		/// </summary>
		/// <param name="value">The raw value object to assign. Tag will be automatically determined from the type.</param>
		public BacnetValue(object value)
		{
			// A null value gets the NULL tag; otherwise the tag follows the runtime type.
			Value = value;
			Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL;
			if (value != null)
				Tag = TagFromType(value.GetType());
		}

		/// <summary>
		/// Get a Application tag enum from the .NET data type of the value
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public BacnetApplicationTags TagFromType(Type t)
		{
			// Only exact types match. long, ulong, byte[], enums and derived types all fall
			// through to CONTEXT_SPECIFIC_ENCODED.
			if (t == typeof(string))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING;
			if (t == typeof(int) || t == typeof(short) || t == typeof(sbyte))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT;
			if (t == typeof(uint) || t == typeof(ushort) || t == typeof(byte))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT;
			if (t == typeof(bool))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN;
			if (t == typeof(float))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL;
			if (t == typeof(double))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE;
			if (t == typeof(BacnetBitString))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_BIT_STRING;
			if (t == typeof(BacnetObjectId))
				return BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID;

			return BacnetApplicationTags.BACNET_APPLICATION_TAG_CONTEXT_SPECIFIC_ENCODED;
		}

		/// <summary>
		/// Standard ToString() Override
		/// </summary>
		/// <returns>Returns the Raw value's ToString() if possible.  Returns an empty string otherwise.</returns>
		public override string ToString()
		{
			// A null value prints as an empty string.
			if (Value == null)
				return "";
			//make a string out of the bytes
			else if (Value.GetType() == typeof(byte[]))
			{
				// Two uppercase hex digits per byte with no separator, so { 0x0A, 0xFF } gives
				// "0AFF".
				string text = "";
				byte[] bytes = (byte[])Value;
				foreach (byte b in bytes)
					text = text + b.ToString("X2");
				return text;
			}
			else
				return Value.ToString();
		}
	}

	/// <summary>
	/// Represents a request/response for a BACnet property and it's data values
	/// </summary>
	public struct BacnetPropertyValue
	{
		/// <summary>
		/// Property reference (Id, Index, etc.)
		/// </summary>
		public BacnetPropertyReference property;
		/// <summary>
		/// BACnet values
		/// </summary>
		public IList<BacnetValue> value;
		/// <summary>
		/// Priority for writing this value
		/// </summary>
		public byte priority;

		/// <summary>
		/// ToString override to pass thru to the BacnetPropertyReference
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only the property reference is printed; the values and priority are not.
			return property.ToString();
		}
	}

	/// <summary>
	/// Structure to contain a full timestamp including both time and tag
	/// </summary>
	public struct BacnetGenericTime
	{
		/// <summary>
		/// Time Tag = Timestamp Type
		/// </summary>
		public BacnetTimestampTags Tag;
		/// <summary>
		/// Time = Actual DateTime
		/// </summary>
		public DateTime Time;
		/// <summary>
		/// Sequence Number = 0 unless a Tag==BACNET_TIMESTAMP_TIME
		/// </summary>
		public UInt16 Sequence;

		/// <summary>
		/// Sequence defaults to 0. Nothing here ties it to Tag; the caller sets both.
		/// </summary>
		public BacnetGenericTime(DateTime Time, BacnetTimestampTags Tag, UInt16 Sequence = 0)
		{
			this.Time = Time;
			this.Tag = Tag;
			this.Sequence = Sequence;
		}
	}
}
