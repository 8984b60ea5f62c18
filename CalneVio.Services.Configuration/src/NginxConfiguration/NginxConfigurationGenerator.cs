/*
 * Edits an nginx configuration held as an XML template and renders it as nginx directive text.
 * Initialize must succeed first: it loads the template into _xmlDoc, which every later call reads
 * and changes in memory, and it requires a nginx.conf root carrying version "1.0". The Change
 * methods rewrite the main error_log, or the listen and location children of the server with id
 * 'rimdav', through the node classes' Initialize and Save. GenerateConfigurationFile then parses
 * the top-level elements into node trees and writes their text. None of these methods saves
 * _xmlDoc, so edits reach only the generated file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	public class NginxConfigurationGenerator
	{
		public bool IsInitialized { get; private set; }

		private XmlDocument _xmlDoc;

		/// <summary>
		/// Only the exact string "1.0" passes the version check; a missing attribute, another
		/// value, a wrong root or any load exception logs and returns false.
		/// </summary>
		public bool Initialize(string templateFilePath)
		{
			try
			{
				_xmlDoc = new XmlDocument();

				_xmlDoc.Load(templateFilePath);

				if (_xmlDoc.DocumentElement.Name != NginxTemplateTag.root)
				{
					LogService.Logger.ErrorFormat("Failed to generate nginx config file. Invalid template used");

					return false;
				}

				XmlAttribute xmlAttribTemplateVer = _xmlDoc.DocumentElement.GetAttributeNode(NginxTemplateTag.version);

				if (xmlAttribTemplateVer == null || xmlAttribTemplateVer.Value != "1.0")
				{
					LogService.Logger.ErrorFormat("Failed to generate nginx config file. Unsupported template version");

					return false;
				}

				this.IsInitialized = true;

				return true;
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to create nginx config generator.", ex);
			}

			return false;
		}

		/// <summary>
		/// When not initialized, returns true without changing anything. A missing error_log
		/// element is created detached and appended as the root's last child only after Save has
		/// written its value, so a failed load or save adds no element. Example: ("/var/log/e.log",
		/// warn) stores the value "\"/var/log/e.log\" warn"; a null, empty or "stderr" path stores
		/// "stderr warn".
		/// </summary>
		public bool ChangeMainContextErrorLog(string logFilePath, NginxErrorLogLevel logLevel)
		{
			try
			{
				if (this.IsInitialized == true)
				{
					bool existing = true;

					// Get main root level error_log xml settings
					XmlElement xmlElemErrorLog = _xmlDoc.SelectSingleNode(NginxTemplateXpath.main_error_log) as XmlElement;

					// Create <error_log> element if not found
					if (xmlElemErrorLog == null)
					{
						existing = false;
						xmlElemErrorLog = _xmlDoc.CreateElement(NginxDirective.error_log);
					}

					NginxConfigurationErrorLogNode configErrorLog = new NginxConfigurationErrorLogNode();

					if (configErrorLog.Initialize(xmlElemErrorLog) == false)
					{
						LogService.Logger.Error("Failed to load nginx main error log settings from xml.");

						return false;
					}

					// Change main root level error_log xml settings
					configErrorLog.File = logFilePath;
					configErrorLog.Level = logLevel;

					if (configErrorLog.Save() == false)
					{
						LogService.Logger.Error("Failed to save nginx main error log settings.");

						return false;
					}

					if (existing == false)
					{
						// Add main root level error_log xml settings
						_xmlDoc.DocumentElement.AppendChild(xmlElemErrorLog);
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to change nginx main error log settings.", ex);
			}

			return false;
		}

		/// <summary>
		/// Only the first listen child of the server is edited. The address is wrapped in brackets
		/// as IPv6, so "::1" with port 8080 saves " [::1]:8080", followed by any options kept from
		/// the existing value. A newly created listen element is prepended so it becomes the
		/// server's first child.
		/// </summary>
		public bool ChangeTorroraDavServerListenInfo(string ivp6Address, int port)
		{
			try
			{
				if (this.IsInitialized == true)
				{
					// Find "rimdav" server
					XmlElement xmlElemServer = _xmlDoc.SelectSingleNode(NginxTemplateXpath.rimdav_server) as XmlElement;

					if (xmlElemServer == null)
					{
						LogService.Logger.Error("Failed to locate rimdav server from xml.");

						return false;
					}

					bool existing = true;

					// Get listen xml settings in "rimdav" server
					XmlElement xmlElemServerListen = xmlElemServer.SelectSingleNode(NginxDirective.listen) as XmlElement;

					// Create <listen> element if not found
					if (xmlElemServerListen == null)
					{
						existing = false;
						xmlElemServerListen = _xmlDoc.CreateElement(NginxDirective.listen);
					}

					NginxConfigurationListenNode configServerListen = new NginxConfigurationListenNode();

					if (configServerListen.Initialize(xmlElemServerListen) == false)
					{
						LogService.Logger.Error("Failed to load rimdav server's address and port from xml.");

						return false;
					}

					// Change main level "rimdav" server address & port xml settings
					configServerListen.Address = string.Format("[{0}]", ivp6Address);
					configServerListen.Port = port;

					if (configServerListen.Save() == false)
					{
						LogService.Logger.Error("Failed to save rimdav server's address and port.");

						return false;
					}

					if (existing == false)
					{
						// Add listen xml settings to "rimdav" server
						xmlElemServer.PrependChild(xmlElemServerListen);
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to change nginx main error log settings.", ex);
			}

			return false;
		}

		/// <summary>
		/// Replaces every location of the server; each tuple gives match expression, URI expression
		/// and root path, so ("=", "/dav", "D:/share") becomes a location valued "= /dav" with a
		/// root child valued "\"D:/share\"". An empty list just removes them all. A failure partway
		/// returns false with the locations added so far left in place.
		/// </summary>
		public bool ChangeTorroraDavServerLocations(List<Tuple<string, string, string>> locations)
		{
			try
			{
				if (this.IsInitialized == true)
				{
					// Find "rimdav" server
					XmlElement xmlElemServer = _xmlDoc.SelectSingleNode(NginxTemplateXpath.rimdav_server) as XmlElement;

					if (xmlElemServer == null)
					{
						LogService.Logger.Error("Failed to locate rimdav server from xml.");

						return false;
					}

					// Find last location element's next element to insert before
					XmlNode xmlNodeToInsertBefore = xmlElemServer.SelectSingleNode(NginxDirective.location + "[last()]");

					if (xmlNodeToInsertBefore != null)
					{
						xmlNodeToInsertBefore = xmlNodeToInsertBefore.NextSibling;
					}

					NginxConfigurationNode configServer = new NginxConfigurationNode();

					if (configServer.Initialize(xmlElemServer) == false)
					{
						LogService.Logger.Error("Failed to load rimdav server from xml.");

						return false;
					}

					// Clear existing "rimdav" server's "location" nodes
					configServer.ClearChildNodes(NginxDirective.location);

					foreach (var loc in locations)
					{
						// Set up new "rimdav" server's "location" node settings
						NginxConfigurationLocationNode configLocation = new NginxConfigurationLocationNode();

						configLocation.MatchingExpression = loc.Item1;
						configLocation.UriExpression = loc.Item2;

						// AddChildNode saves before inserting, so the properties are set first;
						// every location uses the same anchor, so they keep the list's order.
						if (configServer.AddChildNode(_xmlDoc, xmlNodeToInsertBefore, configLocation) == false ||
							configLocation.Save() == false)
						{
							LogService.Logger.Error("Failed to save rimdav server's locations.");

							return false;
						}

						NginxConfigurationRootNode configRoot = new NginxConfigurationRootNode();

						configRoot.Path = loc.Item3;

						if (configLocation.AddChildNode(_xmlDoc, null, configRoot) == false ||
							configRoot.Save() == false)
						{
							LogService.Logger.Error("Failed to save rimdav server's locations.");

							return false;
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to change nginx main error log settings.", ex);
			}

			return false;
		}

		/// <summary>
		/// Returns false when not initialized, when the root has no element children, or on any
		/// exception. Loading the nodes can itself rewrite _xmlDoc, since the node LoadValue
		/// overrides move attributes such as file, level or port into "value".
		/// </summary>
		public bool GenerateConfigurationFile(string filePath)
		{
			try
			{
				if (this.IsInitialized == true)
				{
					List<NginxConfigurationNode> confignodes = new List<NginxConfigurationNode>();

					// Generate all nginx configuration node by reading main level xml nodes
					foreach (XmlElement xmlelem in _xmlDoc.DocumentElement.ChildNodes.OfType<XmlElement>())
					{
						if (xmlelem != null)
						{
							NginxConfigurationNode confignode = NginxConfigurationNode.CreateConfigurationNode(xmlelem.Name);

							if (confignode != null && confignode.Initialize(xmlelem) == true)
							{
								confignodes.Add(confignode);
							}
						}
					}

					if (confignodes.Count <= 0)
					{
						LogService.Logger.ErrorFormat("Failed to generate nginx config file. No config nodes couldn't be loaded from template");

						return false;
					}

					// Remove readonly file attribute if necessary
					if (File.Exists(filePath) == true)
					{
						FileAttributes attribs = File.GetAttributes(filePath);
						File.SetAttributes(filePath, attribs & (~FileAttributes.ReadOnly));
					}

					// Generate nginx configuration file's each main level directive's content
					StreamWriter sw = File.CreateText(filePath);

					foreach (NginxConfigurationNode confignode in confignodes)
					{
						sw.Write(confignode.GetNginxConfString(0));
					}

					sw.Close();

					return true;
				}
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to generate nginx config file.", ex);
			}

			return false;
		}
	}
}
