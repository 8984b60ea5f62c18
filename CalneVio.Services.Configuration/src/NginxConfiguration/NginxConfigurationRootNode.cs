using System;
using System.Xml;

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	/// <summary>
	/// Value format:
	/// 
	///		["]`path`["];
	/// 
	///		path - location path expression
	/// 
	/// XML format:
	/// 
	///		<root value="["]`path`["]" path="["]`path`["]" />
	/// </summary>
	public class NginxConfigurationRootNode : NginxConfigurationNode
	{
		public string Path { get; set; }

		public NginxConfigurationRootNode()
		{
			this.AllowsChildren = false;
			this.Name = NginxDirective.root;
		}

		/// <summary>
		/// The "path" attribute overrides "value" and is moved into it, so a later Save leaves no
		/// stale "path" behind.
		/// </summary>
		protected override string LoadValue(XmlElement xmlElem)
		{
			// Load "value" formatted value
			this.Path = (base.LoadValue(xmlElem) ?? string.Empty).Trim();

			// Load "path" formatted value
			XmlNode xmlAttribPath = xmlElem.Attributes.GetNamedItem("path");

			if (xmlAttribPath != null)
			{
				this.Path = xmlAttribPath.Value.Trim();
				xmlElem.RemoveAttribute("path");
				xmlElem.SetAttribute("value", this.Path);
			}

			// Reload default "value" if necessary
			return GetValue();
		}

		/// <summary>
		/// An unquoted path is wrapped in quotes, and one starting with a quote is output
		/// unchanged. An empty path renders as ".".
		/// </summary>
		protected override string GetValue()
		{
			if (String.IsNullOrEmpty(this.Path) == false)
			{
				if (this.Path.IndexOf('"') == 0)
				{
					return this.Path;
				}
				else
				{
					return string.Format("\"{0}\"", this.Path);
				}
			}

			return ".";
		}
	}
}
