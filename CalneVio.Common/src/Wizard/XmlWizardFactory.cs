/*
 * Builds a wizard graph from XML in two passes. The first pass reads each Node element under the
 * document root, creates a WizardNode for each unique Name from its Type, and keeps the single
 * node marked IsRoot. The second pass reads NavigationGroup elements, each named after a node, and
 * fills that node's action table from its Navigation children, pointing each action at a named
 * Target or at FinishNode. Because every node exists before any navigation is read, targets may be
 * defined later in the document. A missing attribute, duplicate name, unknown target or missing
 * root throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Wizard
{
    /// <summary>Class to help setup a wizard based on an XML definition</summary>
    public class XMLWizardFactory
    {
        /// <summary>
        /// Loads the whole document from the stream's current position and returns only the root
        /// node, so the other nodes are reachable through Navigation tables alone.
        /// </summary>
        public static WizardNode CreateWizard(Stream stream)
        {
            var doc = XDocument.Load(new StreamReader(stream));
            return CreateNodes(doc.Root);
        }

        private static WizardNode CreateNodes(XElement root)
        {
            Validate.ParamNotNull(root, "root");

            // Names are case-sensitive dictionary keys, so "Start" and "start" would become two
            // separate nodes.
            var nodes = new Dictionary<string, WizardNode>();

            WizardNode rootNode = null;
            foreach (var nodeElement in root.Elements("Node"))
            {
                var name = GetRequiredAttribute<string>(nodeElement, "Name");

                var type = GetRequiredAttribute<string>(nodeElement, "Type");

                if (nodes.ContainsKey(name))
                {
                    throw new InvalidOperationException(string.Format("Duplicate Node of name {0}", name));
                }
                    
                var wizardNode = new WizardNode(type);
                    
                nodes[name] = wizardNode;
                    
                // IsRoot is optional and read leniently: a value that bool.TryParse rejects, such
                // as "yes", is ignored, and only a case-insensitive "true" marks the root.
                var isRootAttribute = nodeElement.Attribute("IsRoot");
                if (isRootAttribute != null && isRootAttribute.Value != null)
                {
                    bool isRoot;

                    if (bool.TryParse(isRootAttribute.Value, out isRoot))
                    {
                        if (isRoot)
                        {
                            if (rootNode != null)
                            {
                                throw new InvalidOperationException("Multiple root nodes defined");
                            }
                                
                            rootNode = wizardNode;
                        }
                    }
                }
            }

            // This check runs only after every Node element has been read, so the root node may
            // appear anywhere in the list.
            if (rootNode == null)
            {
                throw new InvalidOperationException("No root node defined");
            }

            CreateNavigationGroups(root, nodes);

            return rootNode;
        }

        /// <summary>
        /// Each group must name an existing node and appear at most once, so each node gets at most
        /// one action table; a node without a group keeps an empty table, and any NavigateToAction
        /// from it throws.
        /// </summary>
        private static void CreateNavigationGroups(XElement root, Dictionary<string, WizardNode> nodes)
        {
            var navigationGroupNames = new HashSet<string>();

            foreach (var navigationGroupElement in root.Elements("NavigationGroup"))
            {
                var groupName = GetRequiredAttribute<string>(navigationGroupElement, "Name");

                if (!nodes.ContainsKey(groupName))
                {
                    throw new InvalidOperationException(string.Format("Node corresponding to name {0} not defined", groupName));
                }
                    
                if (navigationGroupNames.Contains(groupName))
                {
                    throw new InvalidOperationException(string.Format("Multiple NavigationGroup of name {0} defined", groupName));
                }
                    
                navigationGroupNames.Add(groupName);

                CreateNavigations(nodes[groupName], navigationGroupElement.Elements("Navigation"), nodes);
            }
        }

        /// <summary>
        /// Entries go straight into the node's own Navigation dictionary, which is the same table
        /// WizardWindow looks up later.
        /// </summary>
        private static void CreateNavigations(WizardNode node, IEnumerable<XElement> navigations, Dictionary<string, WizardNode> nodes)
        {
            var navigation = node.Navigation;
            var nodeType = node.NodeType;

            foreach (var navigationElement in navigations)
            {
                var action = GetRequiredAttribute<string>(navigationElement, "Action");

                if (navigation.ContainsKey(action))
                {
                    throw new InvalidOperationException(string.Format("Duplicate action {0} defined in node of type {1}", action, nodeType));
                }

                bool finish;
                // Finish takes effect only when present and true, and in that case Target is never
                // read. Finish="false" or a missing Finish requires Target, and a value the
                // boolean converter cannot parse throws.
                if (
                    GetOptionalAttribute(navigationElement, "Finish", out finish) &&
                    finish != false)
                {
                    navigation[action] = WizardNode.FinishNode;
                }
                else
                {
                    var target = GetRequiredAttribute<string>(navigationElement, "Target");

                    if (!nodes.ContainsKey(target))
                    {
                        throw new InvalidOperationException(string.Format("Node with name {0} not defined", target));
                    }
                        
                    navigation[action] = nodes[target];
                }
            }
        }

        /// <summary>
        /// Converts the text through the TypeDescriptor converter for T, which returns the text
        /// unchanged for string; an absent attribute throws with a message such as "Node does not
        /// have a Type attribute".
        /// </summary>
        private static T GetRequiredAttribute<T>(XElement element, string attributeName)
        {
            var attribute = element.Attribute(attributeName);

            if (attribute == null || attribute.Value == null)
            {
                throw new InvalidOperationException(string.Format("{0} does not have a {1} attribute", element.Name, attributeName));
            }

            var converter = TypeDescriptor.GetConverter(typeof(T));

            if (!converter.CanConvertFrom(typeof(String)))
            {
                throw new InvalidCastException(string.Format("Cannot convert from string to {0}", typeof(T)));
            }

            // This will throw an exception if an invalid boolean is passed
            return (T)converter.ConvertFrom(attribute.Value);
        }

        /// <summary>
        /// Returns false and leaves value at default(T) when the attribute is absent, and returns
        /// true after a successful conversion; a present value that cannot be converted throws
        /// rather than returning false.
        /// </summary>
        private static bool GetOptionalAttribute<T>(XElement element, string attributeName, out T value)
        {
            value = default(T);
            var attribute = element.Attribute(attributeName);

            if (attribute == null || attribute.Value == null)
            {
                return false;
            }

            var converter = TypeDescriptor.GetConverter(typeof(T));

            if (!converter.CanConvertFrom(typeof(String)))
            {
                throw new InvalidCastException(string.Format("Cannot convert from string to {0}", typeof(T)));
            }

            // This will throw an exception if an invalid boolean is passed
            value = (T)converter.ConvertFrom(attribute.Value);
            return true;

        }
    }
}
