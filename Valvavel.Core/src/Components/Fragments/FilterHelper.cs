/*
 * Static checks for ConfigurationFileFilter: PassesFilter decides whether a fragment description
 * matches every non-empty criterion list, and ValidateFiler rejects lists holding null or
 * duplicate entries.
 */
using System;
using System.Collections.Generic;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Components.Fragments
{
	class FilterHelper
	{

		/// <summary>
		/// Only static members are used; the private constructor stops instances.
		/// </summary>
		private FilterHelper() {

		}

		public static bool PassesFilter(Valvavel.Core.Components.Fragments.Config.FragmentDescription fragmentDesc, ConfigurationFileFilter filter)
		{

			// Aspects are checked as group, then version, then company; the first mismatch returns
			// false, so only that aspect is logged.
			if (!ProcessFilterAspect(fragmentDesc, fragmentDesc.Info.DependencyGroup, filter.AllowedDependencyGroups, "dependency group"))
				return false;
			if (!ProcessFilterAspect(fragmentDesc, fragmentDesc.Info.Version, filter.AllowedVersions, "version"))
				return false;
			if (!ProcessFilterAspect(fragmentDesc, fragmentDesc.Info.Company, filter.AllowedCompanies, "company name"))
				return false;
			return true;

		}

		private static bool ProcessFilterAspect(Valvavel.Core.Components.Fragments.Config.FragmentDescription fragmentDesc, string fragmentData, ICollection<string> filterCriterias, string humanName)
		{
			// An empty list accepts any value, including a null one.
			if (filterCriterias.Count <= 0) return true;

			foreach (string filter in filterCriterias)
			{
				// Null criteria are skipped, each criterion is trimmed and the fragment value is
				// not, and case is ignored: criterion " V1 " matches "v1", but a value " v1"
				// matches nothing.
				if (filter != null && filter.Trim().Equals(fragmentData, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}

			Log<FilterHelper>.Debug("Fragment '{0}' with {1} '{2}' ignored due to filter of '{3}'", fragmentDesc.DescriptionFileUrl, humanName, fragmentData, Valvavel.Core.Common.StringUtil.SmartJoin(" or ", filterCriterias));
			return false;
		}

		internal static Exception ValidateFiler(ConfigurationFileFilter filter)
		{
			Exception ret;

			// Companies, groups and versions are checked in that order; the first problem is
			// returned rather than thrown, or null when all three are valid.
			ret = ValidateList<string>(filter.AllowedCompanies);
			if (ret != null)
				return ret;

			ret = ValidateList<string>(filter.AllowedDependencyGroups);
			if (ret != null)
				return ret;

			ret = ValidateList<string>(filter.AllowedVersions);
			if (ret != null)
				return ret;

			return null;
		}

		private static Exception ValidateList<T>(ICollection<T> enumerable)
		{
			// Sorting a copy puts equal entries side by side, so one pass over neighbours finds
			// duplicates; the default comparer sorts nulls first, so a null is reported at index 0
			// before Equals could be called on it.
			List<T> sortedList = new List<T>(enumerable);
			sortedList.Sort();
			for (int i = 0; i < sortedList.Count; i++)
			{
				if (sortedList[i] == null)
					return new ArgumentException("Kernel config file filter must not contain <null> elements");
				if (i != 0)
					if (sortedList[i - 1].Equals(sortedList[i]))
						return new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Kernel config file filter must not contain doublettes ({0})", sortedList[i]));
			}

			return null;
		}
	}
}
