// Stand-in for Phydeaux.Utilities.DynamicComparer<T>, an outside library that no package registry
// serves. It holds only what CrystalCollector.SortCrystalList calls: a sort expression of the form
// "<Property> ASC" or "<Property> DESC" and Compare, which compares that public property of two
// items by reflection.
using System;
using System.Collections;
using System.Reflection;

namespace Phydeaux.Utilities
{
	public class DynamicComparer<T>
	{
		private readonly PropertyInfo _property;
		private readonly bool _descending;

		public DynamicComparer(string orderBy)
		{
			string[] parts = orderBy.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				throw new ArgumentException("No property to sort by", "orderBy");
			_property = typeof(T).GetProperty(parts[0], BindingFlags.Public | BindingFlags.Instance);
			if (_property == null)
				throw new ArgumentException("No public property " + parts[0] + " on " + typeof(T).Name, "orderBy");
			_descending = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
		}

		public int Compare(T x, T y)
		{
			int result = Comparer.Default.Compare(_property.GetValue(x, null), _property.GetValue(y, null));
			return _descending ? -result : result;
		}
	}
}
