/*
 * Supplies the path of the XML template, nginx_conf.xml in a given folder, writing it from an
 * embedded resource when it is missing. GetTemplateFile returns an existing file as is, without
 * checking its content, and otherwise calls CreateDefaultTemplateFile, which overwrites the target
 * with the resource. Both log and return null when the folder is missing or any step throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

// Configuration template would have:
// +- nginx_conf.xml
// |  +- nginx.conf
// |     +- error_log
// |     +- http
// |        +- server
// |           +- listen
// |           +- location
// |              +- root
// |              +- ...

namespace CalneVio.Services.Configuration.NginxConfiguration
{
	public class NginxConfigurationTemplate
	{
		public const string DefaultTemplateFileName = "nginx_conf.xml";

		public const string EmbeddedTemplateSrcFile = "NginxConfiguration.NginxConfigurationTemplate.xml";

		/// <summary>
		/// Create default template xml file if not exists.
		/// </summary>
		public static string CreateDefaultTemplateFile(string folderPath)
		{
			try
			{
				if (Directory.Exists(folderPath) == false)
				{
					LogService.Logger.ErrorFormat("Failed to create default template file as directory doesn't exist: \"{0}\"", folderPath);

					return null;
				}

				// Specify default template file path
				string templateFilePath = Path.Combine(folderPath, DefaultTemplateFileName);

				// Remove readonly file attribute if necessary
				if (File.Exists(templateFilePath) == true)
				{
					FileAttributes attribs = File.GetAttributes(templateFilePath);
					File.SetAttributes(templateFilePath, attribs & (~FileAttributes.ReadOnly));
				}

				Assembly asm = Assembly.GetAssembly(typeof(NginxConfigurationTemplate));

				// The resource name is the assembly's simple name, a dot, then
				// EmbeddedTemplateSrcFile; for an assembly named A that is
				// "A.NginxConfiguration.NginxConfigurationTemplate.xml". A null stream means no
				// such resource, and the exception thrown is caught below and becomes a null
				// result.
				using (Stream stream = asm.GetManifestResourceStream(asm.GetName().Name + "." + NginxConfigurationTemplate.EmbeddedTemplateSrcFile))
				{
					if (stream == null)
					{
						throw new ApplicationException("Missing embedded resource " + NginxConfigurationTemplate.EmbeddedTemplateSrcFile + " doesn't exists");
					}

					XmlDocument doc = new XmlDocument();

					// Loading and saving through XmlDocument writes the resource re-serialised
					// rather than byte for byte, and a malformed resource throws before anything
					// is written.
					doc.Load(stream);
					doc.Save(templateFilePath);
				}

				return templateFilePath;
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to create default template file.", ex);
			}

			return null;
		}

		/// <summary>
		/// Get template file path
		/// </summary>
		public static string GetTemplateFile(string folderPath)
		{
			try
			{
				if (Directory.Exists(folderPath) == false)
				{
					LogService.Logger.ErrorFormat("Failed to get default template file as directory doesn't exist: \"{0}\"", folderPath);

					return null;
				}

				string templateFilePath = Path.Combine(folderPath, DefaultTemplateFileName);

				if (File.Exists(templateFilePath) == false)
				{
					templateFilePath = NginxConfigurationTemplate.CreateDefaultTemplateFile(folderPath);
				}

				return templateFilePath;
			}
			catch (Exception ex)
			{
				LogService.Logger.Error("Failed to create default template file.", ex);
			}

			return null;
		}
	}
}
