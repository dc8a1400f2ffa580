/*
 * Holds OEM branding and product settings read from an embedded JSON resource, and assembles the
 * web files that are bundled into the executable for Flex and GC200 devices. fetch builds an
 * instance from that resource, and the web-file methods gather resources into arrays of compressed
 * and uncompressed entries. A Flex set is rebuilt on every request because the wifi flag changes
 * two of its entries. The four GC200 sets are built together on the first request and then reused.
 * Callers pick a GC200 set by passing one of the IR, HDMI, RELAY or SL constants as an index.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;


namespace OEMConfigurator
{
	/// <summary>
	/// Settings are public read-write properties so that Json.NET can fill them by name. The two
	/// private web-file fields are ignored under Json.NET's default settings, so they start null
	/// after fetch.
	/// </summary>
	public class OEMConfig
	{
		/// <summary>
		/// Holds the last Flex set built and is replaced on each GetFlexWebFiles call. An array
		/// handed out earlier is never mutated; the field simply points to a new array.
		/// </summary>
		private WebFile[] FlexWebFiles;
		/// <summary>
		/// Indexes into GC200WebFiles, so each value must equal the position of its set inside
		/// buildGC200WebFiles. For example, RELAY = 2 selects the third inner array, the one
		/// carrying the relaySPST images. Reordering either side silently returns the wrong page
		/// set.
		/// </summary>
		public const int IR = 0, HDMI = 1, RELAY = 2, SL = 3;
		/// <summary>
		/// Cache of the four GC200 sets, one inner array per constant above; it stays null until
		/// the first GetGC200WebFiles call.
		/// </summary>
		private WebFile[][] GC200WebFiles;

		public string CopyrightYear { get; set; }
		public string Company { get; set; }
		public string Support { get; set; }
		public string SupportMail { get; set; }
		public string AboutUrl { get; set; }
		public string AboutUrlText { get; set; }
		public string DownloadUrl { get; set; }
		public bool CompanyNameInHeader { get; set; }
		public string GC200 { get; set; }
		public string GC200Short { get; set; }
		public string GC100 { get; set; }
		public string iTach { get; set; }
		public string FlexFull { get; set; }
		public string Flex { get; set; }
		public string FlexLink { get; set; }
		public string FlexPageVersion { get; set; }
		public string GC200PageVersion { get; set; }
		public string GC200PageVersionPrefix { get; set; }
		public Image Logo { get { return Properties.Resources.logo; } }
		public bool ShowGC200Options { get; set; }
		public bool ShowFlexOptions { get; set; }
		public bool ShowITachOptions { get; set; }
		public bool ShowGC100Options { get; set; }
		public bool ShowGCIRLOptions { get; set; }
		public string GCCodeFormatName { get; set; }
		public string HexCodeFormatName { get; set; }
		public string GCCompressedCodeFormatName { get; set; }
		public string JSONCodeFormatName { get; set; }

		public string iHelpName { get; set; }
		public string iHelpFullName { get; set; }
		public string iHelpVersion { get; set; }
		public bool iHelpAllowBrandSet { get; set; }
		public Icon iHelpIcon { get { return Properties.Resources.iHelp; } }
		public Image iHelpLogo { get { return Properties.Resources.iHelpLogo; } }
		/// <summary>
		/// Json.NET fills this from a JSON object whose member names become the keys. It stays null
		/// when the JSON has no FirmwareVersions key, so lookups must handle null.
		/// </summary>
		public IDictionary<string, string> FirmwareVersions { get; set; }

		public string iTestName { get; set; }
		public string iTestFullName { get; set; }
		public string iTestVersion { get; set; }
		public Icon iTestIcon { get { return Properties.Resources.iTest; } }
		public Image iTestLogo { get { return Properties.Resources.iTestLogo; } }

		public string iLearnName { get; set; }
		public string iLearnFullName { get; set; }
		public string iLearnVersion { get; set; }
		public bool iLearnDisableHelp { get; set; }
		public Icon iLearnIcon { get { return Properties.Resources.iLearn; } }
		public Image iLearnLogo { get { return Properties.Resources.iLearnLogo; } }

		public string iConvertName { get; set; }
		public string iConvertFullName { get; set; }
		public string iConvertVersion { get; set; }
		public Icon iConvertIcon { get { return Properties.Resources.iConvert; } }
		public Image iConvertLogo { get { return Properties.Resources.iConvertLogo; } }

		public string Make { get; set; }
		public string FlexWifiModel { get; set; }
		public string FlexIPModel { get; set; }
		public string FlexIPPOEModel { get; set; }
		public string Host { get; set; }

		/// <summary>
		/// Creates a new instance on every call instead of caching one, so each caller gets its own
		/// settings and its own empty web-file caches. If the JSON is malformed, Json.NET throws
		/// and the exception reaches the caller.
		/// </summary>
		public static OEMConfig fetch()
		{
			// Logo and the per-tool icons and logos are not taken from this JSON; their getters
			// read the resources directly on each access.
			// The embedded OEMConfig string resource must be JSON whose keys match these property
			// names; keys that are absent leave the matching property at its default.
			return JsonConvert.DeserializeObject<OEMConfig>(Properties.Resources.OEMConfig);
		}

		/// <summary>
		/// Always rebuilds before returning, so the wifi flag of the latest call decides the
		/// manifest and version entries. The result is the field just assigned: 18 entries, the 15
		/// compressed ones first.
		/// </summary>
		public WebFile[] GetFlexWebFiles(bool iswifi)
		{
			buildFlexWebFiles(iswifi);
			return FlexWebFiles;
		}

		/// <summary>
		/// Entries keep the listed order: the shared assets come first, then success.html and the
		/// two CSV files. Those three are the only entries whose content comes from string
		/// resources rather than byte arrays.
		/// </summary>
		private void buildFlexWebFiles(bool iswifi)
		{
			// When iswifi is true, manifest_wifi and version_wifi are used; when it is false, the
			// ethernet pair is used. Every other entry is the same for both.
			FlexWebFiles = new WebFile[]
			{
				new CompressedWebFile("ajax-loader.gif.gzip", Properties.Resources.ajax_loader_gif),
				new CompressedWebFile("favicon.ico.gzip", Properties.Resources.favicon_ico),
				new CompressedWebFile("icons-18-white.png.gzip", Properties.Resources.icons_18_white_png),
				new CompressedWebFile("index.htm.gzip", Properties.Resources.index_htm),
				new CompressedWebFile("index.js.gzip", Properties.Resources.index_js),
				new CompressedWebFile("jquery.js.gzip", Properties.Resources.jquery_js),
				new CompressedWebFile("jquery.mobile.css.gzip", Properties.Resources.jquery_mobile_css),
				new CompressedWebFile("jquery.mobile.js.gzip", Properties.Resources.jquery_mobile_js),
				new CompressedWebFile("json2.js.gzip", Properties.Resources.json2_js),
				new CompressedWebFile("logo.png.gzip", Properties.Resources.logo_png),
				new CompressedWebFile("oem.css.gzip", Properties.Resources.oem_css),
				new CompressedWebFile("OEMConfig.json.gzip", Properties.Resources.OEMConfig_json),
				new CompressedWebFile("relays.png.gzip", Properties.Resources.relays_png),
				new CompressedWebFile("signalstr.png.gzip", Properties.Resources.signalstr_png),
				new CompressedWebFile("style.css.gzip", Properties.Resources.style_css),
				new UncompressedWebFile("success.html" , Properties.Resources.success),
				new UncompressedWebFile("manifest.csv", iswifi ? Properties.Resources.manifest_wifi : Properties.Resources.manifest_ethernet),
				new UncompressedWebFile("version.csv", iswifi ? Properties.Resources.version_wifi : Properties.Resources.version_ethernet)
			};
		}

		/// <summary>
		/// type must be 0 to 3, normally one of IR, HDMI, RELAY or SL. Any other value makes the
		/// array index throw IndexOutOfRangeException once the cache is built. The same array and
		/// WebFile objects are returned on every call, so a caller's changes to an entry's Content
		/// or Filename persist for later callers.
		/// </summary>
		public WebFile[] GetGC200WebFiles(int type)
		{
			// All four sets are built on first use, so the first call reads every GC200 resource
			// even if only one type is wanted.
			if (GC200WebFiles == null)
			{
				buildGC200WebFiles();
			}
			return GC200WebFiles[type];
		}

		private void buildGC200WebFiles()
		{
			// The inner arrays share the same common assets and differ only in index.htm,
			// index.js, manifest.csv and version.csv. The exception is the RELAY set, which also
			// carries the two relaySPST images, giving it 18 entries while the others have 16.
			// Unlike the Flex set, none of these includes json2.js or relays.png.
			GC200WebFiles = new WebFile[][]
			{
				new WebFile[]
				{
					new CompressedWebFile("ajax-loader.gif.gzip", Properties.Resources.gc200_ajax_loader_gif),
					new CompressedWebFile("favicon.ico.gzip", Properties.Resources.gc200_favicon_ico),
					new CompressedWebFile("icons-18-white.png.gzip", Properties.Resources.gc200_icons_18_white_png),
					new CompressedWebFile("index.htm.gzip", Properties.Resources.gc200_indexIR_htm),
					new CompressedWebFile("index.js.gzip", Properties.Resources.gc200_indexIR_js),
					new CompressedWebFile("jquery.js.gzip", Properties.Resources.gc200_jquery_js),
					new CompressedWebFile("jquery.mobile.css.gzip", Properties.Resources.gc200_jquery_mobile_css),
					new CompressedWebFile("jquery.mobile.js.gzip", Properties.Resources.gc200_jquery_mobile_js),
					new CompressedWebFile("logo.png.gzip", Properties.Resources.gc200_logo_png),
					new CompressedWebFile("oem.css.gzip", Properties.Resources.gc200_oem_css),
					new CompressedWebFile("OEMConfig.json.gzip", Properties.Resources.gc200_OEMConfig_json),
					new CompressedWebFile("signalstr.png.gzip", Properties.Resources.gc200_signalstr_png),
					new CompressedWebFile("style.css.gzip", Properties.Resources.gc200_style_css),
					new UncompressedWebFile("success.html", Properties.Resources.gc200_success),
					new UncompressedWebFile("manifest.csv", Properties.Resources.manifest_ir),
					new UncompressedWebFile("version.csv", Properties.Resources.version_IR)
				},
				new WebFile[]
				{
					new CompressedWebFile("ajax-loader.gif.gzip", Properties.Resources.gc200_ajax_loader_gif),
					new CompressedWebFile("favicon.ico.gzip", Properties.Resources.gc200_favicon_ico),
					new CompressedWebFile("icons-18-white.png.gzip", Properties.Resources.gc200_icons_18_white_png),
					new CompressedWebFile("index.htm.gzip", Properties.Resources.gc200_indexHDMI_htm),
					new CompressedWebFile("index.js.gzip", Properties.Resources.gc200_indexHDMI_js),
					new CompressedWebFile("jquery.js.gzip", Properties.Resources.gc200_jquery_js),
					new CompressedWebFile("jquery.mobile.css.gzip", Properties.Resources.gc200_jquery_mobile_css),
					new CompressedWebFile("jquery.mobile.js.gzip", Properties.Resources.gc200_jquery_mobile_js),
					new CompressedWebFile("logo.png.gzip", Properties.Resources.gc200_logo_png),
					new CompressedWebFile("oem.css.gzip", Properties.Resources.gc200_oem_css),
					new CompressedWebFile("OEMConfig.json.gzip", Properties.Resources.gc200_OEMConfig_json),
					new CompressedWebFile("signalstr.png.gzip", Properties.Resources.gc200_signalstr_png),
					new CompressedWebFile("style.css.gzip", Properties.Resources.gc200_style_css),
					new UncompressedWebFile("success.html", Properties.Resources.gc200_success),
					new UncompressedWebFile("manifest.csv", Properties.Resources.manifest_hdmi),
					new UncompressedWebFile("version.csv", Properties.Resources.version_HDMI)
				},
				new WebFile[]
				{
					new CompressedWebFile("ajax-loader.gif.gzip", Properties.Resources.gc200_ajax_loader_gif),
					new CompressedWebFile("favicon.ico.gzip", Properties.Resources.gc200_favicon_ico),
					new CompressedWebFile("icons-18-white.png.gzip", Properties.Resources.gc200_icons_18_white_png),
					new CompressedWebFile("index.htm.gzip", Properties.Resources.gc200_indexRelay6SPST_htm),
					new CompressedWebFile("index.js.gzip", Properties.Resources.gc200_indexRelay6SPST_js),
					new CompressedWebFile("jquery.js.gzip", Properties.Resources.gc200_jquery_js),
					new CompressedWebFile("jquery.mobile.css.gzip", Properties.Resources.gc200_jquery_mobile_css),
					new CompressedWebFile("jquery.mobile.js.gzip", Properties.Resources.gc200_jquery_mobile_js),
					new CompressedWebFile("logo.png.gzip", Properties.Resources.gc200_logo_png),
					new CompressedWebFile("relaySPSTclosed.png.gzip", Properties.Resources.gc200_relaySPSTclosed_png),
					new CompressedWebFile("relaySPSTopen.png.gzip", Properties.Resources.gc200_relaySPSTopen_png),
					new CompressedWebFile("oem.css.gzip", Properties.Resources.gc200_oem_css),
					new CompressedWebFile("OEMConfig.json.gzip", Properties.Resources.gc200_OEMConfig_json),
					new CompressedWebFile("signalstr.png.gzip", Properties.Resources.gc200_signalstr_png),
					new CompressedWebFile("style.css.gzip", Properties.Resources.gc200_style_css),
					new UncompressedWebFile("success.html", Properties.Resources.gc200_success),
					new UncompressedWebFile("manifest.csv", Properties.Resources.manifest_relay6SPST),
					new UncompressedWebFile("version.csv", Properties.Resources.version_Relay)
				},
				new WebFile[]
				{
					new CompressedWebFile("ajax-loader.gif.gzip", Properties.Resources.gc200_ajax_loader_gif),
					new CompressedWebFile("favicon.ico.gzip", Properties.Resources.gc200_favicon_ico),
					new CompressedWebFile("icons-18-white.png.gzip", Properties.Resources.gc200_icons_18_white_png),
					new CompressedWebFile("index.htm.gzip", Properties.Resources.gc200_indexSerial_htm),
					new CompressedWebFile("index.js.gzip", Properties.Resources.gc200_indexSerial_js),
					new CompressedWebFile("jquery.js.gzip", Properties.Resources.gc200_jquery_js),
					new CompressedWebFile("jquery.mobile.css.gzip", Properties.Resources.gc200_jquery_mobile_css),
					new CompressedWebFile("jquery.mobile.js.gzip", Properties.Resources.gc200_jquery_mobile_js),
					new CompressedWebFile("logo.png.gzip", Properties.Resources.gc200_logo_png),
					new CompressedWebFile("oem.css.gzip", Properties.Resources.gc200_oem_css),
					new CompressedWebFile("OEMConfig.json.gzip", Properties.Resources.gc200_OEMConfig_json),
					new CompressedWebFile("signalstr.png.gzip", Properties.Resources.gc200_signalstr_png),
					new CompressedWebFile("style.css.gzip", Properties.Resources.gc200_style_css),
					new UncompressedWebFile("success.html", Properties.Resources.gc200_success),
					new UncompressedWebFile("manifest.csv", Properties.Resources.manifest_serial),
					new UncompressedWebFile("version.csv", Properties.Resources.version_Serial)
				}
			};
		}
	}
}
