using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// Reads the mapping files of a context folder:
    /// Entities/*.xml:
    ///   &lt;Entity Type="Full.TypeName" Provider="..." Mapper="..." KeyGenerator="..."&gt;
    ///     &lt;Table Name="..." ForeignKey="..."&gt;
    ///       &lt;Column Property="..." Name="..." PrimaryKey="true" Timestamp="true" ReadOnly="true" TypeConverter="..."/&gt;
    ///     &lt;/Table&gt;
    ///     &lt;Relation Name="..." ForeignEntityType="..." Cardinality="OneToMany" Mapping="Direct" LocalKeys="A,B" ForeignKeys="C,D"
    ///               RemoveChildAction="Delete" DeleteParentAction="Delete" IsNullable="true" CascadeLocks="false"&gt;
    ///       &lt;IndirectionTable Name="..." LocalKeys="..." ForeignKeys="..."/&gt;   (Mapping="Indirect" only)
    ///     &lt;/Relation&gt;
    ///   &lt;/Entity&gt;
    /// QueryEntities/*.xml: &lt;QueryEntity Type Provider Mapper&gt; Table elements and &lt;Command Name="Default"&gt;SQL&lt;/Command&gt;.
    /// Actions/*.xml: &lt;Action Type Provider Mapper&gt; Command elements and
    ///   &lt;StoredProcedure Name DBName&gt;&lt;Parameter Name DBName Type="Int32" Size="0" Direction="Input"/&gt;&lt;/StoredProcedure&gt;.
    /// A file may hold several of these elements. Types are matched by their full name.
    /// </summary>
    internal static class XmlConfigurationReader
    {
        /// <summary>
        /// Entities are read first, then query entities, then actions. A Type seen twice fails at
        /// Add, leaving the dictionaries holding what was read before it.
        /// </summary>
        public static void Read(string configurationPath,
            IDictionary<string, EntityConfiguration> entities,
            IDictionary<string, QueryEntityConfiguration> queryEntities,
            IDictionary<string, ActionConfiguration> actions)
        {
            foreach (XmlElement element in ReadElements(Path.Combine(configurationPath, "Entities"), "Entity"))
            {
                var configuration = new EntityConfiguration
                {
                    TypeName = element.GetAttribute("Type"),
                    Mapper = GetString(element, "Mapper"),
                    Provider = GetString(element, "Provider"),
                    KeyGenerator = GetString(element, "KeyGenerator")
                };
                ReadTables(element, configuration.TableMappingList);
                foreach (XmlElement relationElement in element.SelectNodes("Relation"))
                {
                    configuration.RelationList.Add(ReadRelation(relationElement));
                }
                // Keyed by the Type attribute's full type name.
                entities.Add(configuration.TypeName, configuration);
            }

            foreach (XmlElement element in ReadElements(Path.Combine(configurationPath, "QueryEntities"), "QueryEntity"))
            {
                var configuration = new QueryEntityConfiguration
                {
                    TypeName = element.GetAttribute("Type"),
                    Mapper = GetString(element, "Mapper"),
                    Provider = GetString(element, "Provider")
                };
                ReadTables(element, configuration.TableMappingList);
                ReadCommands(element, configuration.CommandList);
                queryEntities.Add(configuration.TypeName, configuration);
            }

            foreach (XmlElement element in ReadElements(Path.Combine(configurationPath, "Actions"), "Action"))
            {
                var configuration = new ActionConfiguration
                {
                    TypeName = element.GetAttribute("Type"),
                    Mapper = GetString(element, "Mapper"),
                    Provider = GetString(element, "Provider")
                };
                ReadCommands(element, configuration.CommandList);
                foreach (XmlElement procedureElement in element.SelectNodes("StoredProcedure"))
                {
                    var procedure = new StoredProcedureConfiguration
                    {
                        Name = procedureElement.GetAttribute("Name"),
                        DBName = procedureElement.GetAttribute("DBName")
                    };
                    foreach (XmlElement parameterElement in procedureElement.SelectNodes("Parameter"))
                    {
                        procedure.Parameters.Add(new StoredProcedureParameterConfiguration
                        {
                            Name = parameterElement.GetAttribute("Name"),
                            DBName = parameterElement.GetAttribute("DBName"),
                            Type = (DbType)Enum.Parse(typeof(DbType), parameterElement.GetAttribute("Type"), true),
                            Size = parameterElement.HasAttribute("Size") ? int.Parse(parameterElement.GetAttribute("Size"), CultureInfo.InvariantCulture) : 0,
                            Direction = parameterElement.HasAttribute("Direction")
                                ? (ParameterDirection)Enum.Parse(typeof(ParameterDirection), parameterElement.GetAttribute("Direction"), true)
                                : ParameterDirection.Input
                        });
                    }
                    configuration.StoredProcedureList.Add(procedure);
                }
                actions.Add(configuration.TypeName, configuration);
            }
        }

        /// <summary>
        /// Lazy: each file is loaded only when enumeration reaches it, so a malformed file throws
        /// after earlier elements were already added.
        /// </summary>
        private static IEnumerable<XmlElement> ReadElements(string folder, string elementName)
        {
            if (!Directory.Exists(folder))
            {
                // A missing folder yields nothing rather than failing.
                yield break;
            }

            string[] files = Directory.GetFiles(folder, "*.xml");
            // Ordinal sorting fixes the file order, which decides list order and which duplicate
            // fails.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                var document = new XmlDocument();
                document.Load(file);
                // "//" matches at any depth, so a file may wrap several elements in any root.
                foreach (XmlElement element in document.SelectNodes("//" + elementName))
                {
                    yield return element;
                }
            }
        }

        private static void ReadTables(XmlElement element, ICollection<TableMappingConfiguration> tables)
        {
            // Only direct Table children are read.
            foreach (XmlElement tableElement in element.SelectNodes("Table"))
            {
                var table = new TableMappingConfiguration
                {
                    TableName = tableElement.GetAttribute("Name"),
                    ForeignKey = GetString(tableElement, "ForeignKey")
                };
                foreach (XmlElement columnElement in tableElement.SelectNodes("Column"))
                {
                    table.Add(new PropertyToColumnAssignmentConfiguration
                    {
                        Property = columnElement.GetAttribute("Property"),
                        Column = columnElement.HasAttribute("Name") ? columnElement.GetAttribute("Name") : columnElement.GetAttribute("Property"),
                        IsPrimaryKey = XmlEntityContextReader.GetBool(columnElement, "PrimaryKey"),
                        IsTimestamp = XmlEntityContextReader.GetBool(columnElement, "Timestamp"),
                        ReadOnly = XmlEntityContextReader.GetBool(columnElement, "ReadOnly"),
                        TypeConverterName = GetString(columnElement, "TypeConverter")
                    });
                }
                tables.Add(table);
            }
        }

        private static void ReadCommands(XmlElement element, ICollection<CommandConfiguration> commands)
        {
            foreach (XmlElement commandElement in element.SelectNodes("Command"))
            {
                commands.Add(new CommandConfiguration
                {
                    Name = commandElement.GetAttribute("Name"),
                    CommandText = commandElement.InnerText.Trim()
                });
            }
        }

        private static IRelationConfiguration ReadRelation(XmlElement element)
        {
            // Mapping defaults to Direct; only Indirect builds an IndirectRelationConfiguration.
            RelationMapping mapping = element.HasAttribute("Mapping")
                ? (RelationMapping)Enum.Parse(typeof(RelationMapping), element.GetAttribute("Mapping"), true)
                : RelationMapping.Direct;
            RelationConfiguration relation = mapping == RelationMapping.Indirect ? new IndirectRelationConfiguration() : new DirectRelationConfiguration();
            relation.Name = element.GetAttribute("Name");
            relation.ForeignEntityTypeName = element.GetAttribute("ForeignEntityType");
            relation.RelationMapping = mapping;
            // Absent attributes leave the configuration's own defaults in place.
            if (element.HasAttribute("Cardinality"))
                relation.Cardinality = (Cardinality)Enum.Parse(typeof(Cardinality), element.GetAttribute("Cardinality"), true);
            if (element.HasAttribute("RemoveChildAction"))
                relation.RemoveChildAction = (RelationAction)Enum.Parse(typeof(RelationAction), element.GetAttribute("RemoveChildAction"), true);
            if (element.HasAttribute("DeleteParentAction"))
                relation.DeleteParentAction = (RelationAction)Enum.Parse(typeof(RelationAction), element.GetAttribute("DeleteParentAction"), true);
            // IsNullable is true when absent; when present, its value decides.
            relation.IsNullable = !element.HasAttribute("IsNullable") || XmlEntityContextReader.GetBool(element, "IsNullable");
            relation.CascadeLocks = XmlEntityContextReader.GetBool(element, "CascadeLocks");
            AddKeys(relation.LocalKeys, element.GetAttribute("LocalKeys"));
            AddKeys(relation.ForeignKeys, element.GetAttribute("ForeignKeys"));

            var indirect = relation as IndirectRelationConfiguration;
            XmlElement tableElement = element.SelectSingleNode("IndirectionTable") as XmlElement;
            // IndirectionTable is ignored on a direct relation, and its absence leaves the
            // indirection table unset.
            if (indirect != null && tableElement != null)
            {
                indirect.IndirectionTable.Name = tableElement.GetAttribute("Name");
                AddKeys(indirect.IndirectionTable.LocalKeys, tableElement.GetAttribute("LocalKeys"));
                AddKeys(indirect.IndirectionTable.ForeignKeys, tableElement.GetAttribute("ForeignKeys"));
            }
            return relation;
        }

        private static void AddKeys(IList<string> keys, string list)
        {
            // Empty entries are dropped and keys trimmed: "A, B,," gives A and B.
            foreach (string key in list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                keys.Add(key.Trim());
            }
        }

        private static string GetString(XmlElement element, string attribute)
        {
            string value = element.GetAttribute(attribute);
            // An empty attribute is treated like a missing one and becomes null.
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
