/*
 * A CrossBlockItem marked as the Application kind; BootstrapperConfiguration creates one for each
 * mustnotbeinstalled/application element, passing the application GUID map from ScoutSettings.
 */
using System;
using System.Collections.Generic;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class ApplicationBlockItem : CrossBlockItem
    {
        public ApplicationBlockItem(XmlNode node, Dictionary<string, Guid> guids)
            : base(node, guids)
        {
            CrossBlockItemType = Valvavel.Bootstrapper.UI.Common.ConfigurationManager.CrossBlockItemType.Application;
        }
    }
}
