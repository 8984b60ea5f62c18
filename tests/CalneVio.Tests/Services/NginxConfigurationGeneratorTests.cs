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
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string template = NginxConfigurationTemplate.GetTemplateFile(folder);
            Assert.NotNull(template);

            var generator = new NginxConfigurationGenerator();
            Assert.True(generator.Initialize(template));
            Assert.True(generator.ChangeTorroraDavServerListenInfo("::1", 8443));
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
            Assert.DoesNotContain("location  / {", text);
            Directory.Delete(folder, true);
        }
    }
}
