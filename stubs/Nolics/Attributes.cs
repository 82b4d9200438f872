// Stands in for the Nolics ORMapper: the attributes that persistent classes carry, and their value conversions.
using System;

namespace Nolics.ORMapper.Base
{
	public enum NControlPropertyTypes
	{
		PrimaryKey
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NObjectAttribute : Attribute
	{
		public string TableName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DataSourceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class NControlPropertyAttribute : Attribute
	{
		public NControlPropertyAttribute(NControlPropertyTypes type)
		{
		}

		public int Ordinal { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class StringValueAttribute : Attribute
	{
		public int Length { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class GuidValueAttribute : Attribute
	{
		public bool AutoGenGUID { get; set; }

		public static Guid ValueFromDS(object value)
		{
			return value is Guid ? (Guid)value : Guid.Empty;
		}

		public static object ValueToDS(Guid value)
		{
			return value == Guid.Empty ? DBNull.Value : (object)value;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class BooleanValueAttribute : Attribute
	{
		public static bool ValueFromDS(object value)
		{
			return value is bool && (bool)value;
		}

		public static object SaveAsBool(bool value)
		{
			return value ? (object)true : DBNull.Value;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class IntegerValueAttribute : Attribute
	{
		public static int ValueFromDS(object value)
		{
			return value is int ? (int)value : 0;
		}

		public static object ValueToDS(int value)
		{
			return value == 0 ? DBNull.Value : (object)value;
		}
	}

	public class LengthException : Exception
	{
		public LengthException(string field, int length)
			: base(string.Format("The value of {0} is longer than {1} characters.", field, length))
		{
		}
	}
}
