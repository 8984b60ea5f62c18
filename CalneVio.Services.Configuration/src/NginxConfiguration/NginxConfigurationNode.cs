/*
 * Models one nginx directive backed by an XML element and its subtree. Initialize takes the
 * element's name, lets LoadValue read "value" (subclasses parse their own attributes there and may
 * rewrite the element), builds typed children through CreateConfigurationNode grouped by name in
 * ChildrenByType, and only then records the element in _xmlElem, which Save, ClearChildNodes and
 * AddChildNode require. Save writes GetValue back into the element; GetNginxConfString renders the
 * tree as nginx text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	public class NginxConfigurationNode
	{
		protected XmlElement _xmlElem = null;

		public bool AllowsDuplicate { get; protected set; }

		public bool AllowsChildren { get; protected set; }

		public string Name { get; protected set; }

		public string Value { get; protected set; }

		public Dictionary<string, List<NginxConfigurationNode>> ChildrenByType { get; protected set; }

		public NginxConfigurationNode()
		{
			// Default configuration node allows duplicate directives and children
			this.AllowsDuplicate = true;
			this.AllowsChildren = true;
		}

		public bool IsValid { get { return (_xmlElem != null); } }

		/// <summary>
		/// Returns false only for a null element. When AllowsChildren is false, child elements stay
		/// in the XML but are neither loaded nor rendered.
		/// </summary>
		public bool Initialize(XmlElement xmlElem)
		{
			if (xmlElem != null)
			{
				this.Name = xmlElem.Name;

				// Load node directive's value
				LoadValue(xmlElem);

				// Initialize child nodes if allowed and present
				if (this.AllowsChildren == true && xmlElem.HasChildNodes == true)
				{
					foreach (XmlNode xmlNode in xmlElem.ChildNodes)
					{
						if (xmlNode.NodeType == XmlNodeType.Element)
						{
							XmlElement xmlElemChild = xmlNode as XmlElement;

							if (xmlElemChild != null)
							{
								NginxConfigurationNode nodeChild = NginxConfigurationNode.CreateConfigurationNode(xmlElemChild.Name);

								if (nodeChild.Initialize(xmlElemChild) == true)
								{
									AddChildNode(nodeChild);
								}
								else
								{
									LogService.Logger.ErrorFormat("Failed to load config node: \"{0}\"", xmlElemChild.ToString());
								}
							}
						}
					}
				}

				_xmlElem = xmlElem;

				return true;
			}

			return false;
		}

		/// <summary>
		/// An empty GetValue leaves any existing "value" attribute as it is. Child save results are
		/// ignored, so true means only that this node has an element.
		/// </summary>
		public bool Save()
		{
			if (_xmlElem != null)
			{
				string value = GetValue();

				if (string.IsNullOrEmpty(value) == false)
				{
					_xmlElem.SetAttribute("value", value);
				}

				if (ChildrenByType != null)
				{
					foreach (List<NginxConfigurationNode> configNodes in ChildrenByType.Values)
					{
						foreach (NginxConfigurationNode configNode in configNodes)
						{
							configNode.Save();
						}
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Example at indent 1: a location valued "= /dav" with one root child valued "\"x\"" gives
		/// "\tlocation = /dav {\r\n", then "\t\troot \"x\";\r\n", then "\t}\r\n\r\n". Children
		/// print grouped by name, so interleaved XML siblings of different names come out gathered
		/// together.
		/// </summary>
		public string GetNginxConfString(int indent)
		{
			StringBuilder sb = new StringBuilder();

			// Add indent
			sb.Append('\t', indent);

			// Add directive name
			sb.Append(this.Name);

			// Add directive value
			string value = GetValue();

			if (string.IsNullOrEmpty(value) == false)
			{
				sb.Append(" ");
				sb.Append(value);
			}

			// Add directive children
			if (ChildrenByType != null && ChildrenByType.Count > 0)
			{
				sb.Append(" {\r\n");

				foreach (List<NginxConfigurationNode> configNodes in ChildrenByType.Values)
				{
					foreach (NginxConfigurationNode configNode in configNodes)
					{
						sb.Append(configNode.GetNginxConfString(indent + 1));

						// For a directive that disallows duplicates, only the first node in its
						// group is printed.
						if (configNode.AllowsDuplicate == false)
						{
							break;
						}
					}
				}

				// Add indent
				sb.Append('\t', indent);

				sb.Append("}\r\n");
			}
			else
			{
				sb.Append(";");
			}

			sb.Append("\r\n");

			return sb.ToString();
		}

		/// <summary>
		/// Removes every child element with this name from both the XML and the tree. If no child
		/// was ever added, ChildrenByType is still null and only the XML is cleared.
		/// </summary>
		public bool ClearChildNodes(string nginxDirective)
		{
			if (_xmlElem != null && string.IsNullOrEmpty(nginxDirective) == false)
			{
				// Clear XML child nodes with child node's name
				foreach (XmlNode xmlNode in _xmlElem.ChildNodes.Cast<XmlNode>().ToList())
				{
					if (xmlNode.NodeType == XmlNodeType.Element && xmlNode.Name == nginxDirective)
					{
						_xmlElem.RemoveChild(xmlNode);
					}
				}

				// Clear config child nodes by child node's name
				if (this.ChildrenByType != null)
				{
					this.ChildrenByType.Remove(nginxDirective);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the child's XML element from its current properties: the element is assigned
		/// directly and saved before insertion, without Initialize, so the child's properties must
		/// be set beforehand. Placement is before xmlNodeToInsertBefore when given, else right
		/// after the last sibling of the same name, else at the end.
		/// </summary>
		public bool AddChildNode(XmlDocument xmlDoc, XmlNode xmlNodeToInsertBefore, NginxConfigurationNode childNode)
		{
			if (_xmlElem != null && childNode != null)
			{
				XmlElement xmlElemChild = xmlDoc.CreateElement(childNode.Name);

				childNode._xmlElem = xmlElemChild;

				if (childNode.Save() == false)
				{
					LogService.Logger.ErrorFormat("Failed to save child node \"{0}\" xml.", childNode.Name);

					return false;
				}

				if (xmlNodeToInsertBefore != null)
				{
					_xmlElem.InsertBefore(childNode._xmlElem, xmlNodeToInsertBefore);
				}
				else
				{
					// Relative XPath for the last element child with the same name, which keeps
					// same-name directives together.
					XmlNode xmlNodeSame = _xmlElem.SelectSingleNode(childNode.Name + "[last()]");

					if (xmlNodeSame != null)
					{
						_xmlElem.InsertAfter(childNode._xmlElem, xmlNodeSame);
					}
					else
					{
						_xmlElem.AppendChild(childNode._xmlElem);
					}
				}
				
				AddChildNode(childNode);

				return true;
			}

			return false;
		}

		protected virtual string LoadValue(XmlElement xmlElem)
		{
			XmlNode xmlAttribValue = xmlElem.Attributes.GetNamedItem("value");

			if (xmlAttribValue != null)
			{
				this.Value = xmlAttribValue.Value;
			}

			return this.Value;
		}

		protected virtual string GetValue()
		{
			return this.Value;
		}

		/// <summary>
		/// The group list is created before the duplicate check. A second node of a type with
		/// AllowsDuplicate false is dropped with a warning, so the first one read wins.
		/// </summary>
		protected void AddChildNode(NginxConfigurationNode childConfigNode)
		{
			if (ChildrenByType == null)
			{
				ChildrenByType = new Dictionary<string, List<NginxConfigurationNode>>();
			}

			List<NginxConfigurationNode> configNodes;

			if (ChildrenByType.TryGetValue(childConfigNode.Name, out configNodes) == false)
			{
				configNodes = new List<NginxConfigurationNode>();
				ChildrenByType.Add(childConfigNode.Name, configNodes);
			}

			if (childConfigNode.AllowsDuplicate == false && configNodes.Count > 0)
			{
				LogService.Logger.WarnFormat("Failed to load duplicated config node: \"{0}\"", childConfigNode.Name);
			}
			else
			{
				configNodes.Add(childConfigNode);
			}
		}

		/// <summary>
		/// Exact, case-sensitive match; any other name, such as http or server, gets a generic node
		/// that keeps its raw value and allows children and duplicates. Never returns null.
		/// </summary>
		public static NginxConfigurationNode CreateConfigurationNode(string nginxDirective)
		{
			switch (nginxDirective)
			{
				case NginxDirective.error_log:
					return new NginxConfigurationErrorLogNode();

				case NginxDirective.listen:
					return new NginxConfigurationListenNode();

				case NginxDirective.location:
					return new NginxConfigurationLocationNode();

				case NginxDirective.root:
					return new NginxConfigurationRootNode();
			}

			return new NginxConfigurationNode();
		}
	}
}
