using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	/// <summary>
	/// Value format:
	/// 
	///		[`file`] [`level`]
	/// 
	///		file	- logging file path | "stderr"
	///		level	- debug | info | notice | warn | error | crit | alert | emerg
	/// 
	/// XML format:
	/// 
	///		<error_log value="[`file`] [`level`]"/>
	/// </summary>
	public class NginxConfigurationErrorLogNode : NginxConfigurationNode
	{
		public string File { get; set; }

		public NginxErrorLogLevel Level { get; set; }

		public NginxConfigurationErrorLogNode()
		{
			this.AllowsDuplicate = false;
			this.AllowsChildren = false;
			this.Name = "error_log";
			this.Level = NginxErrorLogLevel.error;
		}

		protected override string LoadValue(XmlElement xmlElem)
		{
			string[] words = null;

			// Load "value" formatted value
			string val = base.LoadValue(xmlElem);

			if (String.IsNullOrEmpty(val) == false)
			{
				// A quoted value is split on quotes so that a path with spaces stays whole. For
				// example, "\"C:\\a b\\e.log\" warn" splits into "C:\\a b\\e.log" and " warn", and
				// Trim removes the space.
				if (val.Contains('"'))
				{
					words = val.Split("\"".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				}
				else
				{
					words = val.Split(" \t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				}
			}

			if (words != null && words.Count() > 0)
			{
				this.File = words[0].Trim();

				if (words.Count() > 1)
				{
					string levelWord = words[1].Trim();

					// A level word that is not a defined name keeps the current level, which is
					// error by default.
					if (Enum.IsDefined(typeof(NginxErrorLogLevel), levelWord) == true)
					{
						this.Level = (NginxErrorLogLevel)Enum.Parse(typeof(NginxErrorLogLevel), levelWord);
					}
				}
			}

			// Load "file" formatted value
			XmlNode xmlAttribFileName = xmlElem.Attributes.GetNamedItem("file");

			if (xmlAttribFileName != null)
			{
				this.File = xmlAttribFileName.Value.Trim();
				xmlElem.RemoveAttribute("file");
			}

			// Load "level" formatted value
			XmlNode xmlAttribLevel = xmlElem.Attributes.GetNamedItem("level");

			if (xmlAttribLevel != null && Enum.IsDefined(typeof(NginxErrorLogLevel), xmlAttribLevel.Value) == true)
			{
				this.Level = (NginxErrorLogLevel)Enum.Parse(typeof(NginxErrorLogLevel), xmlAttribLevel.Value.Trim());
			}

			// The attributes are moved into "value", so a later Save leaves none of them stale.
			if (xmlAttribFileName != null || xmlAttribLevel != null)
			{
				xmlElem.RemoveAttribute("level");
				xmlElem.SetAttribute("value", GetValue());
			}

			// Reload default "value" if necessary
			return GetValue();
		}

		/// <summary>
		/// The file is always quoted, so "stderr" falls back unquoted. For example, File "x.log"
		/// with level warn gives "\"x.log\" warn".
		/// </summary>
		protected override string GetValue()
		{
			StringBuilder sb = new StringBuilder();

			if (String.IsNullOrEmpty(this.File) == false && this.File != "stderr")
			{
				sb.Append('"');
				sb.Append(this.File);
				sb.Append('"');
			}
			else
			{
				sb.Append("stderr");
			}

			sb.Append(" ");
			sb.Append(Enum.GetName(typeof(NginxErrorLogLevel), this.Level));

			return sb.ToString();
		}
	}
}
