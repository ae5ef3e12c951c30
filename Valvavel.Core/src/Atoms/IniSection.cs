/*
 * Pairs a section name with its key/value dictionary, holding the dictionary reference as passed
 * rather than a copy.
 */
namespace Valvavel.Core.Atoms
{
    using System.Collections.Generic;

    public class IniSection
    {
        private readonly string _sectionName;
        private readonly IDictionary<string, string> _parameters;

        public IniSection(string sectionName, IDictionary<string, string> parameters)
        {
            _sectionName = sectionName;
            _parameters = parameters;
        }

        public IDictionary<string, string> Parameters
        {
            get { return _parameters; }
        }

        public string SectionName
        {
            get { return _sectionName; }
        }
    }
}
