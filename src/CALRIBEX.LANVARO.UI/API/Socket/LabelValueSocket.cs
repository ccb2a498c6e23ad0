/*
 * Builds label/value suggestion lists for a property reached from a parsed content path, filtered
 * by a search string. Query resolves the property's ContentPointer and picks one of four
 * strategies. Referenced entities give their text as label and their ID as value. Plain values are
 * projected, de-duplicated and returned as both label and value.
 */
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
	public class LabelValueSocket
	{
		public class LabelValueItem
		{
			public string Value { get; set; }
			public string Label { get; set; }
		}

		/// <summary>
		/// Filtering is left to QuickSearch on the queried entities, and null rows are skipped, so
		/// the list can be shorter than the query.
		/// </summary>
		private IEnumerable<LabelValueItem> QueryEntity(ContentPointer pointer, string searchString)
		{
			IQueryable q = SecuredEntityStore.QueryAll(pointer);
			q = q.QuickSearch(searchString);

			List<LabelValueItem> ret = new List<LabelValueItem>();
			foreach (IEntity item in q)
			{
				if (item != null)
				{
					LabelValueItem el = new LabelValueItem();
					el.Label = item.ToString();
					el.Value = item.ID.ToString();

					ret.Add(el);
				}
			}
			return ret;
		}

		private IEnumerable<LabelValueItem> QueryComponentPrimary(ContentPointer pointer, string searchString)
		{
			IQueryable q = SecuredEntityStore.QueryAll(pointer.Mapping.GetPointer());

			List<LabelValueItem> ret = new List<LabelValueItem>();
			Path path = pointer.NavigationPath;
			foreach (object r in q.Select(path.ToString()).Distinct())
			{
				// The search runs in memory after Distinct and ignores case. A null searchString
				// becomes empty, which every string contains, so all distinct values come back.
				if (r != null && r.ToString().Contains(searchString ?? string.Empty, StringComparison.OrdinalIgnoreCase))
				{
					LabelValueItem item = new LabelValueItem();
					item.Label = r.ToString();
					item.Value = r.ToString();

					ret.Add(item);
				}
			}
			return ret;
		}

		private IEnumerable<LabelValueItem> QueryComponentPrimaryCollection(ContentPointer pointer, string searchString)
		{
			IQueryable q = SecuredEntityStore.QueryAll(pointer.Mapping.GetPointer());

			List<LabelValueItem> ret = new List<LabelValueItem>();
			Path path = pointer.NavigationPath;
			// SelectMany flattens each row's collection into single values, so rows holding {a,b}
			// and {b,c} give a, b, c after Distinct.
			foreach (object value in q.SelectMany(path.ToString()).Distinct())
			{
				if (value != null && value.ToString().Contains(searchString ?? string.Empty, StringComparison.OrdinalIgnoreCase))
				{
					LabelValueItem item = new LabelValueItem();
					item.Label = value.ToString();
					item.Value = value.ToString();

					ret.Add(item);
				}
			}

			return ret;
		}

		private IEnumerable<LabelValueItem> QueryEntityPrimary(ContentPointer pointer, string searchString)
		{
			IQueryable q = SecuredEntityStore.QueryAll(pointer);
			q = q.QuickSearch(searchString);

			List<LabelValueItem> ret = new List<LabelValueItem>();
			// The property is projected by name through Dynamic LINQ, so values arrive untyped;
			// label and value both carry the value's text.
			foreach (var item in q.Select(pointer.NavigationMapping.Name).Distinct())
			{
				if (item != null)
				{
					LabelValueItem el = new LabelValueItem();
					el.Label = item.ToString();
					el.Value = item.ToString();

					ret.Add(el);
				}
			}
			return ret;
		}

		public IEnumerable<LabelValueItem> Query(string path, string property, string searchString)
		{
			ContentPointer pointer = ContentPointer.Parse(path).GetPointer(property);
			if (pointer.NavigationMapping.IsEntityType)
			{
				return QueryEntity(pointer, searchString);
			}
			// Checked only after entity references. This branch runs when IsPersistent and
			// IsPrimary agree, whether both are true or both are false. Otherwise the collection
			// test decides the query.
			if (pointer.NavigationClass.IsPersistent.Equals(ReflectionHelper.IsPrimary(pointer.NavigationMapping.ContentType)))
			{
				return QueryEntityPrimary(pointer, searchString);
			}
			if (ReflectionHelper.IsCollection(pointer.NavigationMapping.Type))
			{
				return QueryComponentPrimaryCollection(pointer, searchString);
			}
			return QueryComponentPrimary(pointer, searchString);
		}
	}
}
