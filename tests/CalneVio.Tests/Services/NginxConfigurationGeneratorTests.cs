/*
 * Checks that NginxConfigurationGenerator turns an XML template into an nginx configuration file:
 * Initialize loads the template, the Change calls edit the elements it holds, and
 * GenerateConfigurationFile writes the text that the assertions then search. Each test works in a
 * fresh folder under the temp path and deletes it at the end. The first test uses the template
 * file NginxConfigurationTemplate gives for a folder. The second writes its own template with a
 * comment node, extra attributes and an existing listen port, then a template whose server element
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalneVio.Services.Configuration.NginxConfiguration;
using Xunit;

namespace CalneVio.Tests.Services
{
    public class NginxConfigurationGeneratorTests
    {
        [Fact]
        public void WritesListenPortAndLocationsIntoTheConfiguration()
        {
            // A GUID in "N" form (32 hex digits, no dashes) gives a folder name that does not
            // clash with other runs.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string template = NginxConfigurationTemplate.GetTemplateFile(folder);
            Assert.NotNull(template);

            var generator = new NginxConfigurationGenerator();
            Assert.True(generator.Initialize(template));
            // The address is passed without brackets; the expected output below shows the
            // generator writes it as "[::1]" with the port after a colon.
            Assert.True(generator.ChangeTorroraDavServerListenInfo("::1", 8443));
            // Each tuple is (modifier, location path, root folder); an empty modifier still leaves
            // its separating space, so "/media" comes out as "location  /media {" with two spaces.
            Assert.True(generator.ChangeTorroraDavServerLocations(new List<Tuple<string, string, string>>
            {
                Tuple.Create("", "/media", "/srv/media"),
                Tuple.Create("^~", "/docs", "/srv/docs"),
            }));
            string output = Path.Combine(folder, "nginx.conf");
            Assert.True(generator.GenerateConfigurationFile(output));

            string text = File.ReadAllText(output);
            Assert.Contains("listen  [::1]:8443;", text);
            Assert.Contains("location  /media {", text);
            Assert.Contains("location ^~ /docs {", text);
            Assert.Contains("root \"/srv/docs\";", text);
            // Once the list is set, the output must hold no plain "/" location, only the locations
            // passed in.
            Assert.DoesNotContain("location  / {", text);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EditsTemplateWithCommentsAttributesAndPortlessListen()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string template = Path.Combine(folder, NginxConfigurationTemplate.DefaultTemplateFileName);
            // The template's listen element already carries port 9000, which the new listen info
            // must override, and its root element has both a path and a value attribute.
            File.WriteAllText(template, "<nginx.conf version=\"1.0\"><!-- edited --><error_log file=\"old.log\" />" +
                "<http><server id=\"rimdav\"><listen value=\"[::1]\" port=\"9000\" /><root path=\"/srv\" value=\"html\" />" +
                "</server></http></nginx.conf>");

            var generator = new NginxConfigurationGenerator();
            Assert.True(generator.Initialize(template));
            Assert.True(generator.ChangeMainContextErrorLog("new.log", NginxErrorLogLevel.warn));
            Assert.True(generator.ChangeTorroraDavServerListenInfo("::1", 8443));
            Assert.True(generator.ChangeTorroraDavServerLocations(new List<Tuple<string, string, string>>
            {
                Tuple.Create("", "/media", "/srv/media"),
            }));
            string output = Path.Combine(folder, "nginx.conf");
            Assert.True(generator.GenerateConfigurationFile(output));

            string text = File.ReadAllText(output);
            Assert.Contains("error_log \"new.log\" warn;", text);
            Assert.Contains("listen  [::1]:8443;", text);
            // The root element is written from its path attribute, quoted and tab-indented.
            Assert.Contains("\troot \"/srv\";", text);
            Assert.Contains("location  /media {", text);

            // A server element with no children must still accept new locations, so the call
            // succeeds when there is nothing to replace.
            File.WriteAllText(template, "<nginx.conf version=\"1.0\"><http><server id=\"rimdav\" /></http></nginx.conf>");
            generator = new NginxConfigurationGenerator();
            Assert.True(generator.Initialize(template));
            Assert.True(generator.ChangeTorroraDavServerLocations(new List<Tuple<string, string, string>>
            {
                Tuple.Create("", "/media", "/srv/media"),
            }));
            Directory.Delete(folder, true);
        }
    }
}
