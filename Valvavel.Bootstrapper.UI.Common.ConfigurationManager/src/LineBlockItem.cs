/*
 * A CrossBlockItem marked as the Line kind; all parsing and the Guid lookup happen in the
 * CrossBlockItem constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class LineBlockItem : CrossBlockItem
    {
        public LineBlockItem(XmlNode node, Dictionary<string, Guid> guids)
            : base(node, guids)
        {
            CrossBlockItemType = Valvavel.Bootstrapper.UI.Common.ConfigurationManager.CrossBlockItemType.Line;
        }
    }
}
