/*
 * Recognizes tag values among parsed strings and converts them to objects of the requested type
 * for a data member.
 */
using Valvavel.Core.Common.XmlMapper;
using System;

namespace Valvavel.Core.Presentation.Lux
{
    public interface ITagHandlerService
    {
        bool IsTagValue(string value, IParsingContext parsingContext);
        object ProcessTagValue(string value, Type valueType, IDataMember dataMember, IParsingContext parsingContext);
	}
}
