using System;
using System.Xml;

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	/// <summary>
	/// Value format:
	/// 
	///		[`match_expression`] [`uri_expression`];
	/// 
	///		match_expression	- matching types & expressions
	///		uri_expression		- matching uri expression
	/// 
	/// XML format:
	/// 
	///		<location match="`match_expression`" uri="`uri_expression`" value="`match_expression` `uri_expression`"/>
	/// </summary>
	public class NginxConfigurationLocationNode : NginxConfigurationNode
	{
		public string MatchingExpression { get; set; }

		public string UriExpression { get; set; }

		public NginxConfigurationLocationNode()
		{
			this.Name = NginxDirective.location;
		}

		/// <summary>
		/// The first space splits the match expression from the uri. A single word is taken as the
		/// uri only, so "= /x" gives "=" and "/x", while "/x" gives only the uri.
		/// </summary>
		protected override string LoadValue(XmlElement xmlElem)
		{
			// Load "value" formatted value
			string val = (base.LoadValue(xmlElem) ?? string.Empty).Trim();

			if (String.IsNullOrEmpty(val) == false)
			{
				int spaceIndex = val.IndexOf(" ");

				if (spaceIndex == -1)
				{
					this.UriExpression = val;
				}
				else
				{
					this.MatchingExpression = val.Substring(0, spaceIndex).Trim();
					this.UriExpression = val.Substring(spaceIndex + 1).Trim();
				}
			}

			// Load "match" formatted value
			XmlNode xmlAttribMatchExp = xmlElem.Attributes.GetNamedItem("match");

			if (xmlAttribMatchExp != null)
			{
				this.MatchingExpression = xmlAttribMatchExp.Value.Trim();
				xmlElem.RemoveAttribute("match");
			}

			// Load "uri" formatted value
			XmlNode xmlAttribUriExp = xmlElem.Attributes.GetNamedItem("uri");

			if (xmlAttribUriExp != null)
			{
				this.UriExpression = xmlAttribUriExp.Value.Trim();
				xmlElem.RemoveAttribute("uri");
			}

			// The attributes are moved into "value", so a later Save leaves none of them stale.
			if (xmlAttribMatchExp != null || xmlAttribUriExp != null)
			{
				xmlElem.SetAttribute("value", GetValue());
			}

			// Reload default "value" if necessary
			return GetValue();
		}

		/// <summary>
		/// An empty match expression leaves a leading space, such as " /x".
		/// </summary>
		protected override string GetValue()
		{
			string value = string.Format("{0} {1}",
					string.IsNullOrEmpty(this.MatchingExpression) == false ? this.MatchingExpression : "",
					string.IsNullOrEmpty(this.UriExpression) == false ? this.UriExpression : "");

			return value;
		}
	}
}
