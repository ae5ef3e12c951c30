/*
 * Holds a file wildcard and three lists that limit which fragment descriptions are accepted by
 * dependency group, version and company; an empty list sets no limit.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Components.Fragments
{
	public class ConfigurationFileFilter
	{
		public string FileWildcard { get { return _fileWildcard; } set { _fileWildcard = value; } }
		/// <summary>
		/// The lists are exposed directly and cannot be replaced, so callers fill them through Add.
		/// </summary>
		public ICollection<string> AllowedDependencyGroups { get { return _limitToDependencyGroup; } }
		public ICollection<string> AllowedVersions { get { return _limitToVersion; } }
		public ICollection<string> AllowedCompanies { get { return _limitToCompany; } }

		List<string> _limitToDependencyGroup = new List<string>();
		List<string> _limitToVersion = new List<string>();
		List<string> _limitToCompany = new List<string>();
		string _fileWildcard;
	}
}
