/*
 * Decides whether a fragment description passes a configuration file filter. It checks dependency
 * group, version and company in that order and stops at the first aspect that fails. It also
 * validates a filter's three lists for null entries and duplicates, returning the first problem as
 * an exception object rather than throwing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Valvavel.Core.Common;
using Valvavel.Core.Components.Fragments.Config;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Components.Fragments {
  class FilterHelper {
    private FilterHelper() {
    }

    public static bool PassesFilter(FragmentDescription fragmentDesc, ConfigurationFileFilter filter) {

      if (!ProcessFilterAspect(fragmentDesc, fragmentDesc.Info.DependencyGroup, filter.AllowedDependencyGroups, "dependency group")) {
          return false;
        }

      if (!ProcessFilterAspect(fragmentDesc, fragmentDesc.Info.Version, filter.AllowedVersions, "version")) {
          return false;
        }

      if (!ProcessFilterAspect(fragmentDesc, fragmentDesc.Info.Company, filter.AllowedCompanies, "company name")) {
          return false;
        }

      // all filters passed, so this file is accepted
      return true;
    }

    private static bool ProcessFilterAspect(FragmentDescription fragmentDesc, string fragmentData, ICollection<string> filterCriterias, string humanName) {
      // An empty list leaves that aspect unrestricted, so an empty AllowedVersions accepts any
      // version.
      if (filterCriterias.Count <= 0) { // if there are no criteria, everything passes
        return true;
      }

      foreach (var allowedDependecyGroup in filterCriterias) {
        // Only the criterion is trimmed, and case is ignored under the current culture, so " Core
        // " matches "core". Null criteria are skipped.
        if (null != allowedDependecyGroup && allowedDependecyGroup.Trim().Equals(fragmentData, StringComparison.CurrentCultureIgnoreCase)) {
          return true;
        }
      }

      // Logging happens only on rejection and names the aspect and every allowed value.
      Log<FilterHelper>.Debug("Fragment '{0}' with {1} '{2}' ignored due to filter of '{3}'",
                                fragmentDesc.DescriptionFileUrl, humanName, fragmentData, StringUtil.SmartJoin(" or ", filterCriterias));
      return false;
    }

    internal static Exception ValidateFiler(ConfigurationFileFilter filter) {
      Exception result = ValidateList(filter.AllowedCompanies);
      if (null != result) {
        return result;
      }
      result = ValidateList(filter.AllowedDependencyGroups);
      if (null != result) {
        return result;
      }
      result = ValidateList(filter.AllowedVersions);
      if (null != result) {
        return result;
      }

      return null;
    }

    private static Exception ValidateList<T>(ICollection<T> enumerable) {
      // Sorting a copy leaves the caller's collection untouched. It also makes equal items
      // adjacent, so only neighbours need comparing: [b, a, b] sorts to [a, b, b] and the
      // duplicate shows up at i = 2. The default comparer puts null first, so a null entry is
      // reported at i = 0.
      List<T> list = new List<T>(enumerable);
      list.Sort();

      for (int i = 0; i < list.Count; i++) {
        if (null == list[i]) {
          return new ArgumentException("Kernel config file filter must not contain <null> elements");
        } else if (i != 0) {
          // Equals here is exact, so "Core" and "core" do not count as duplicates.
          if (list[i - 1].Equals(list[i])) {
            return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Kernel config file filter must not contain doublettes ({0})", list[i]));
          }
        }

      }
      return null;
    }

  }
}
