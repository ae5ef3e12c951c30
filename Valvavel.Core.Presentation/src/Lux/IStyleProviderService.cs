/*
 * Named styles parsed from XML documents; a style reports through CanApply whether it fits a
 * target object and changes it through Apply, while providers look up, enumerate and merge styles.
 */
using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Core.Presentation.Lux
{
    public interface IStyle
    {
        string Name
        {
            get;
        }

        bool CanApply(object target);

		void Apply(object target);
    }

    public interface IStyleProviderService : IEnumerable<IStyle>
    {
        IStyle this[string styleName]
        {
            get;
        }

        void ParseStyleDocument(XmlDocument styleDocument);
        void MergeProvider(IStyleProviderService provider);
        void MergeProvider(IEnumerable<IStyleProviderService> providers);

	}
}
