using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	/// <summary>
	/// Value format:
	/// 
	///		[`address`]:[`port`] [options]
	/// 
	///		address	- *.* | IPv4 | [IPv6]
	///		port	- port number
	/// 
	///		*			- all IPv4
	///		[::]		- all IPv6
	///		0.0.0.0		- all IPv4
	///		127.0.0.1	- local IPv4
	///		[::1]		- local IPv6
	/// 
	/// XML format:
	/// 
	/// <listen port="`port`" address="`address` value="`options`"/>
	/// </summary>
	public class NginxConfigurationListenNode : NginxConfigurationNode
	{
		/// <summary>
		/// Zero means no port.
		/// </summary>
		public int Port { get; set; }

		public string Address { get; set; }

		public NginxConfigurationListenNode()
		{
			this.AllowsChildren = false;
			this.Name = NginxDirective.listen;
		}

		/// <summary>
		/// Parses "addr:port opts". The last colon splits the address from the port, so "[::1]:80"
		/// gives "[::1]" and 80. A bare number is taken as the port, and any other bare word as the
		/// address. The rest is kept in Value as options.
		/// </summary>
		protected override string LoadValue(XmlElement xmlElem)
		{
			string[] words = null;

			// Load "value" formatted value
			string val = base.LoadValue(xmlElem);

			if (String.IsNullOrEmpty(val) == false)
			{
				words = val.Split(" \t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			}

			if (words != null && words.Count() > 0)
			{
				int portSeparatorIndex = words[0].LastIndexOf(':');
				if (portSeparatorIndex < words[0].LastIndexOf(']')) portSeparatorIndex = -1;

				if (portSeparatorIndex == -1)
				{
					int portValue;
					int.TryParse(words[0], out portValue);
					this.Port = portValue;

					if (this.Port == 0)
					{
						this.Address = words[0];
					}
				}
				else
				{
					this.Address = words[0].Substring(0, portSeparatorIndex);
					// A non-numeric port after the colon throws here.
					this.Port = int.Parse(words[0].Substring(portSeparatorIndex + 1));
				}

				StringBuilder sb = new StringBuilder();

				for (int i = 1; i < words.Count(); i++)
				{
					sb.Append(words[i]);
					sb.Append(" ");
				}

				this.Value = sb.ToString().Trim();
			}

			// Load "port" formatted value
			XmlNode xmlAttribPort = xmlElem.Attributes.GetNamedItem("port");

			if (xmlAttribPort != null)
			{
				int port = int.Parse(xmlAttribPort.Value.Trim());

				// A port attribute of 0 keeps the port parsed from "value".
				if (port != 0)
				{
					this.Port = int.Parse(xmlAttribPort.Value.Trim());
				}
				xmlElem.RemoveAttribute("port");
			}

			// Load "address" formatted value
			XmlNode xmlAttribAddress = xmlElem.Attributes.GetNamedItem("address");

			if (xmlAttribAddress != null)
			{
				this.Address = xmlAttribAddress.Value.Trim();
				xmlElem.RemoveAttribute("address");
			}

			// The attributes are moved into "value", so a later Save leaves none of them stale.
			if (xmlAttribPort != null || xmlAttribAddress != null)
			{
				xmlElem.SetAttribute("value", GetValue());
			}

			// Reload default "value" if necessary
			return GetValue();
		}

		/// <summary>
		/// The leading space doubles the space after the name. With no address and no port the
		/// output is "localhost".
		/// </summary>
		protected override string GetValue()
		{
			StringBuilder sb = new StringBuilder();

			string addr = "localhost";

			if (String.IsNullOrEmpty(this.Address) == false || this.Port != 0)
			{
				addr = string.Format("{0}{1}{2}",
					string.IsNullOrEmpty(this.Address) == false ? this.Address : "",
					string.IsNullOrEmpty(this.Address) == false && this.Port != 0 ? ":" : "",
					this.Port != 0 ? this.Port.ToString() : "");
			}

			sb.Append(" ");
			sb.Append(addr);

			if (string.IsNullOrEmpty(this.Value) == false)
			{
				sb.Append(" ");
				sb.Append(this.Value);
			}

			return sb.ToString();
		}
	}
}
