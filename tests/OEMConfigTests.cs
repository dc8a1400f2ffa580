/*
 * Checks the branding that OEMConfig loads and the web page sets it builds for Flex and GC200
 * units, and needs no running units. Compressed files are compared after Unzip decompresses them,
 * plain ones by content through Text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using gc_commons.Devices;
using Newtonsoft.Json.Linq;
using OEMConfigurator;
using Xunit;

namespace Tests
{
    public class OEMConfigTests
    {
        private static string Unzip(WebFile file)
        {
            // The cast makes a plain file fail with InvalidCastException rather than be read as
            // gzip.
            using (var gzip = new GZipStream(new MemoryStream(((CompressedWebFile)file).Content), CompressionMode.Decompress))
            {
                return new StreamReader(gzip).ReadToEnd();
            }
        }

        private static string Text(WebFile[] set, string name)
        {
            // Single requires exactly one file of that name in the set, so a missing or doubled
            // file fails here.
            return ((UncompressedWebFile)set.Single(file => file.Filename == name)).Content;
        }

        [Fact]
        public void FetchReadsTheBranding()
        {
            OEMConfig config = OEMConfig.fetch();
            Assert.Equal(new[] { "Acme", "Acme Flex WiFi", "Acme Flex IP", "Acme Flex IP PoE", "acme-unit" },
                new[] { config.Make, config.FlexWifiModel, config.FlexIPModel, config.FlexIPPOEModel, config.Host });
            Assert.True(config.CompanyNameInHeader);
            Assert.Null(config.FirmwareVersions);
            // Every writable property except FirmwareVersions, which fetch leaves null, must have
            // a value.
            foreach (var property in typeof(OEMConfig).GetProperties().Where(p => p.CanWrite && p.Name != "FirmwareVersions"))
            {
                Assert.True(property.GetValue(config) != null, property.Name + " has no value");
            }
        }

        [Fact]
        public void LogosAndIconsLoad()
        {
            OEMConfig config = OEMConfig.fetch();
            foreach (var image in new[] { config.Logo, config.iHelpLogo, config.iTestLogo, config.iLearnLogo, config.iConvertLogo })
            {
                Assert.True(image.Width > 0);
            }
            foreach (var icon in new[] { config.iHelpIcon, config.iTestIcon, config.iLearnIcon, config.iConvertIcon })
            {
                // Each icon is converted to a bitmap to show that it decodes.
                Assert.True(icon.ToBitmap().Width > 0);
            }
        }

        [Fact]
        public void FlexPageSets()
        {
            var config = new OEMConfig();
            WebFile[] wifi = config.GetFlexWebFiles(true), ethernet = config.GetFlexWebFiles(false);
            // Both sets list the same files in the same order, so the loop below can match files
            // by index.
            Assert.Equal(wifi.Select(file => file.Filename), ethernet.Select(file => file.Filename));
            for (int x = 0; x < wifi.Length; x++)
            {
                // Every file except the manifest and the version must be identical once
                // decompressed; the version, checked below, must differ between WiFi and Ethernet.
                if (wifi[x].Filename != "manifest.csv" && wifi[x].Filename != "version.csv")
                {
                    Assert.Equal(wifi[x] is CompressedWebFile ? Unzip(wifi[x]) : Text(wifi, wifi[x].Filename),
                        ethernet[x] is CompressedWebFile ? Unzip(ethernet[x]) : Text(ethernet, ethernet[x].Filename));
                }
            }
            Assert.NotEqual(Text(wifi, "version.csv"), Text(ethernet, "version.csv"));
            Assert.Equal("Acme", (string)JObject.Parse(Unzip(wifi.Single(file => file.Filename == "OEMConfig.json.gzip")))["Make"]);
            Assert.Contains("index.js", Unzip(wifi.Single(file => file.Filename == "index.htm.gzip")));
        }

        [Fact]
        public void GC200PageSets()
        {
            var config = new OEMConfig();
            WebFile[][] sets = { config.GetGC200WebFiles(OEMConfig.IR), config.GetGC200WebFiles(OEMConfig.HDMI), config.GetGC200WebFiles(OEMConfig.RELAY), config.GetGC200WebFiles(OEMConfig.SL) };
            // A repeated request returns the same array instance rather than a rebuilt one, and 4
            // is past the last of the four kinds.
            Assert.Same(sets[0], config.GetGC200WebFiles(OEMConfig.IR));
            Assert.Throws<IndexOutOfRangeException>(() => config.GetGC200WebFiles(4));

            foreach (string index in new[] { "index.htm.gzip", "index.js.gzip" })
            {
                // Each kind has its own index page and script, so each yields four distinct texts.
                Assert.Equal(4, sets.Select(set => Unzip(set.Single(file => file.Filename == index))).Distinct().Count());
            }
            for (int x = 0; x < sets.Length; x++)
            {
                // Indexing sets by the kind constants assumes IR, HDMI, RELAY and SL are 0 to 3 in
                // that order; only the relay set carries relaySPST images, and its manifest lists
                // them.
                Assert.Equal(x == OEMConfig.RELAY, sets[x].Any(file => file.Filename.StartsWith("relaySPST")));
                foreach (WebFile file in sets[x].Where(file => file.Filename.EndsWith(".gzip")))
                {
                    Assert.NotEmpty(Unzip(file));
                }
            }
            Assert.Contains("relaySPSTopen.png.gzip", Text(sets[OEMConfig.RELAY], "manifest.csv"));

            // The first comma-separated field of the IR set's version.csv must convert to the
            // version GC200 counts as current.
            var gc200 = new GC200 { WebpageVersion = Text(sets[OEMConfig.IR], "version.csv").Split(',')[0] };
            Assert.Equal(GC200.CURRENT_WEBPAGE_VERSION, gc200.DecimalWebpageVersion());
        }
    }
}
