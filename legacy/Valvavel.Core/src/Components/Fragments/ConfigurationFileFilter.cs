/*
 * Holds a file wildcard and three string lists that limit by dependency group, version and
 * company. The lists are created once and exposed only as collections that callers fill in place.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Components.Fragments
{
    public class ConfigurationFileFilter
    {
        private string _fileWildcard;
		private List<string> _limitToDependencyGroup = new List<string>();
		private List<string> _limitToVersion = new List<string>();
		private List<string> _limitToCompany = new List<string>();

        
		public string FileWildcard
        {
            get
            {
                return _fileWildcard;
            }
            set
            {
                _fileWildcard = value;
            }
        }
	
	
		/// <summary>
		/// There is no setter, so callers add to the returned list directly and every read sees
		/// that same list instance.
		/// </summary>
		public ICollection<String> AllowedDependencyGroups
		{
			get { return _limitToDependencyGroup; }
		}
	
		public ICollection<String> AllowedVersions
		{
			get { return _limitToVersion; }
		}
	
		public ICollection<String> AllowedCompanies
		{
			get { return _limitToCompany; }
		}
    }
}
