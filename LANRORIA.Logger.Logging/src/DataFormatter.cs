using System;
using System.Collections;
using System.Text;
using LANRORIA.Logger.Logging.Common;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// Base of the data formatters: the types they tell apart, the format settings they read,
	/// the type formatters for other types, and sorting of lists and dictionary keys.
	/// </summary>
	public abstract class DataFormatter
	{
		public static readonly Type STRING = typeof(String);
		public static readonly Type BOOLEAN = typeof(Boolean);
		public static readonly Type CHAR = typeof(Char);
		public static readonly Type BYTE = typeof(Byte);
		public static readonly Type SBYTE = typeof(SByte);
		public static readonly Type INT16 = typeof(Int16);
		public static readonly Type UINT16 = typeof(UInt16);
		public static readonly Type INT32 = typeof(Int32);
		public static readonly Type UINT32 = typeof(UInt32);
		public static readonly Type INT64 = typeof(Int64);
		public static readonly Type UINT64 = typeof(UInt64);
		public static readonly Type SINGLE = typeof(Single);
		public static readonly Type DOUBLE = typeof(Double);
		public static readonly Type DECIMAL = typeof(Decimal);
		public static readonly Type DATE_TIME = typeof(DateTime);
		public static readonly Type TIMESPAN = typeof(TimeSpan);

		private const int DEFAULT_MAXIMUM_DEPTH = 5;

		protected readonly object monitor = new object();

		// A null format means ToString() of the value.
		protected string dateTimeFormat;
		protected string decimalFormat;
		protected string doubleFormat;
		protected string floatFormat;
		protected string integerFormat;
		protected string longFormat;
		protected string trueValue = "true";
		protected string falseValue = "false";
		protected bool isKeySortingEnabled;
		protected bool isListSortingEnabled;

		private int maximumDepth = DEFAULT_MAXIMUM_DEPTH;
		private readonly ArrayList typeFormatters = new ArrayList();
		private readonly Hashtable typeFormatterMap = new Hashtable();

		protected DataFormatter()
		{
		}

		/// <summary>
		/// How deep into nested collections the formatters go.
		/// </summary>
		public int MaximumDepth
		{
			get { return this.maximumDepth; }
			set { this.maximumDepth = value; }
		}

		/// <summary>
		/// A copy of the list of type formatters, in the order they were added.
		/// </summary>
		public TypeFormatter[] TypeFormatters
		{
			get
			{
				lock (this.monitor)
				{
					return (TypeFormatter[])this.typeFormatters.ToArray(typeof(TypeFormatter));
				}
			}
		}

		/// <summary>
		/// Adds a type formatter; one added later for the same type replaces the earlier one.
		/// </summary>
		public void AddTypeFormatter(TypeFormatter _typeFormatter)
		{
			if (_typeFormatter == null)
			{
				throw new ArgumentNullException();
			}

			lock (this.monitor)
			{
				TypeFormatter old = (TypeFormatter)this.typeFormatterMap[_typeFormatter.SupportedType];
				if (old != null)
				{
					this.typeFormatters.Remove(old);
				}
				this.typeFormatters.Add(_typeFormatter);
				this.typeFormatterMap[_typeFormatter.SupportedType] = _typeFormatter;
			}
		}

		/// <summary>
		/// The type formatter for exactly this type, or null.
		/// </summary>
		public TypeFormatter GetTypeFormatter(Type _type)
		{
			lock (this.monitor)
			{
				return (TypeFormatter)this.typeFormatterMap[_type];
			}
		}

		public abstract string Format(object _data);

		public abstract void Format(object _data, StringBuilder _sb);

		public abstract DataFormatter Copy();

		/// <summary>
		/// The elements in sorted order (see ElementComparer).
		/// </summary>
		protected static object[] Sort(IEnumerable _list)
		{
			ArrayList list = new ArrayList();
			foreach (object o in _list)
			{
				list.Add(o);
			}
			list.Sort(ElementComparer.Instance);
			return list.ToArray();
		}

		/// <summary>
		/// The dictionary's keys in sorted order (see ElementComparer).
		/// </summary>
		protected object[] SortKeys(IDictionary _dictionary)
		{
			return Sort(_dictionary.Keys);
		}

		/// <summary>
		/// The same date rule as the {zone} pattern token: the offset of a January day from
		/// October 30 to April 2, else that of a July day.
		/// </summary>
		protected static string GetLocalTimeZone(int _month, int _day)
		{
			if (_month < 4 || (_month == 4 && _day <= 2) || (_month == 10 && _day >= 30) || _month > 10)
			{
				return Constants.ISO_8601_JANUARY_TIME_ZONE;
			}
			return Constants.ISO_8601_JULY_TIME_ZONE;
		}

		/// <summary>
		/// Orders nulls first, then values by type name, then values of one type by their own
		/// comparison when they have one, else by their text. It never throws on mixed types.
		/// </summary>
		private sealed class ElementComparer : IComparer
		{
			public static readonly ElementComparer Instance = new ElementComparer();

			public int Compare(object _x, object _y)
			{
				if (_x == null || _y == null)
				{
					return (_x == null ? 0 : 1) - (_y == null ? 0 : 1);
				}

				Type tx = _x.GetType();
				Type ty = _y.GetType();
				if (tx != ty)
				{
					return string.CompareOrdinal(tx.FullName, ty.FullName);
				}
				if (_x is IComparable)
				{
					return ((IComparable)_x).CompareTo(_y);
				}
				return string.CompareOrdinal(_x.ToString(), _y.ToString());
			}
		}
	}
}
