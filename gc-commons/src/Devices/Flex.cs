/*
 * Models a Flex unit. The Version setter splits a firmware string into major number, device ID,
 * minor number and suffix fields. The dev-build, upgrade and WiFi or Ethernet checks all read
 * those fields. Populate fills Make, Model, PCB, Version and MAC from an HTTP Id query plus a TCP
 * command on port 4998. The brand and MAC setters each open their own TCP connection on that port,
 * send one command and disconnect.
 */
using gc_commons.HttpModels.Flex;
using gc_commons.Learners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace gc_commons.Devices
{
  public class Flex : Device
  {
    /// <summary>
    /// DeviceID values compared by IsEthernet and IsWifi.
    /// </summary>
    private const string FLEXIP = "3000";
    private const string FLEXWF = "2000";

    /// <summary>
    /// NeedsUpgrade reports an upgrade when the parsed MinorVersion is below this value for the
    /// matching interface.
    /// </summary>
    public static readonly decimal CURRENT_ETHERNET_VERSION = 21;
    public const string CURRENT_ETHERNET_VERSION_FULL = "710-3000-21";

    public static readonly decimal CURRENT_WIFI_VERSION = 21;
    public const string CURRENT_WIFI_VERSION_FULL = "710-2000-21";


    // default to true as indeterminate is dev build
    private bool devBuildMarked = true;

    /// <summary>
    /// Maps device error reply strings to readable descriptions.
    /// </summary>
    public static Dictionary<string, string> error_codes = new Dictionary<string, string>()
    {
          { "ERR 001", "Command not found" },
          { "ERR 002", "Invalid command syntax" },
          { "ERR 003", "Invalid connector address" },
          { "ERR 004", "Cariage return not found" },
          { "ERR 005", "Command not supported" },
          { "ERR 006", "Settings are locked" },

          { "ERR IR001", "Invalid ID value" },
          { "ERR IR002", "Invalid frequency" },
          { "ERR IR003", "Invalid repeat count" },
          { "ERR IR004", "Invalid offset" },
          { "ERR IR005", "Invalid IR pulse value" },
          { "ERR IR006", "Odd number of IR pulse values" },
          { "ERR IR007", "Maximum pulse pair limit exceeded" },


          { "ERR SL001", "Invalid baud rate" },
          { "ERR SL002", "Invalid flow control setting" },
          { "ERR SL003", "Invalid parity setting" },

          { "ERR RS001", "Invalid logical relay type." },
          { "ERR RS002", "Invalid logical relay state." },
          { "ERR RS003", "Unsupported operation." },
          { "ERR RS004", "Logical relay disabled or not available." },
          { "ERR RS008", "Invalid sensor notify port value." },
          { "ERR RS009", "Invalid sensor notify timer value" }

    };

    public override ILookup<string, string> Error_Codes
    {
      get
      {

        return error_codes_lookup;
      }
    }
    /// <summary>
    /// Built once per instance with ToLookup, so it holds the dictionary's entries as they were at
    /// construction.
    /// </summary>
    private ILookup<string, string> error_codes_lookup =
      error_codes.ToLookup(x => x.Key, x => x.Value);
  
    /// <summary>
    /// Group 1 is the major number, group 2 the device ID, group 3 an optional "xx" dev marker,
    /// group 4 the minor digits and group 5 any trailing non-space suffix. For example,
    /// "710-2000-xx21b" gives 710, 2000, dev marked, 21 and "b".
    /// </summary>
    Regex VersionRegex = new Regex(@"(\d+)-(\d+)-(xx)?(\d+)([^\s]*)");



    public override string Version
    {
      get
      {
        // Rebuilt without the "xx" marker, so a dev-marked string read back differs from the one
        // that was set.
        return MajorVersion + "-" + DeviceID + "-" + MinorVersion + BuildSuffix;
      }
      set
      {
        // The pattern is unanchored, so surrounding text is ignored and the first match wins.
        var match = VersionRegex.Match(value);

        if (match.Success)
        {
          MajorVersion = match.Groups[1].Value;
          DeviceID = match.Groups[2].Value;
          devBuildMarked = !string.IsNullOrEmpty(match.Groups[3].Value);
          MinorVersion = match.Groups[4].Value;
          BuildSuffix = match.Groups[5].Value;
        }
        else
        {
          // The fields keep their previous values when nothing matches.
          throw new FormatException();
        }
      }
    }

    internal override void Populate()
    {
      GCConnect connection = new GCConnect();

      connection.ConnectTcp(Address, 4998);
      // The finally block disconnects even if the Id query, the version parse or the MAC substring
      // throws.
      try
      {
        Id info = new Id().Get<Id>(Address);

        Make = info.Make;
        Model = info.Model;
        // The fixed prefix puts the board version in the third dash-separated part, which is where
        // CanUpgrade reads it.
        PCB = "xxx-xxxx-" + info.BoardVersion;

        // Throws FormatException on an unparseable firmware string, which leaves MAC_Address
        // unset.
        Version = info.FirmwareVersion;

        // Drops the first four characters of the reply. A reply shorter than that throws.
        MAC_Address = connection.RunCommand("getmac\r", "MAC").Substring(4).Trim();
      }
      finally
      {
        connection.DisconnectTcp();
      }
    }

    public override bool IsIRDevice()
    {
      return true;
    }

    public override bool IsSerialDevice()
    {
      return true;
    }


    public override bool IsRelayDevice()
    {
      return true;
    }

    public override bool IsDevBuild()
    {
      if (devBuildMarked)
      {
        return true;
      }
      // empty is no db
      else if (string.IsNullOrWhiteSpace(BuildSuffix))
      {
        return false;
      }
      // starts with c, for some   hardware
      else if (new Regex(@"^[c-z]\d+$").IsMatch(BuildSuffix))
      {
        return false;
      }

      //otherwise something else
        return true;
    }

    public override bool isValidVersion()
    {
      // Only these three major numbers are accepted.
      return MajorVersion == "700" || MajorVersion == "701" || MajorVersion == "710";
    }

    public override bool NeedsUpgrade()
    {
      if (IsWifi())
      {
        // A dev build always needs an upgrade. Otherwise a minor of "19" is below 21 and also
        // needs one.
        return (decimal.Parse(MinorVersion) < CURRENT_WIFI_VERSION || IsDevBuild());
      }

      return (decimal.Parse(MinorVersion) < CURRENT_ETHERNET_VERSION || IsDevBuild());
    }

    public override bool CanUpgrade()
    {
      if (PCB == null) return false;
      string[] pcb_ver = PCB.Split('-');
      if (pcb_ver.Length < 3) return false;

      // The part is tried as decimal first and hex only if that fails. "9" gives true and "08"
      // gives false, while "a" fails decimal and reads as hex 10, giving true.
      try
      {
        return Int32.Parse(pcb_ver[2]) > 8;
      }
      catch (FormatException)
      {
        try
        {
          return Convert.ToInt32(pcb_ver[2], 16) > 8;
        }
        catch (FormatException)
        {
          return false;
        }
      }
    }

    public void SetBrand(string make, string model, string host)
    {

      GCConnect connection = new GCConnect();

      connection.ConnectTcp(Address, 4998);
      connection.RunCommand("setbrand," + make + "," + model + "," + host + "\r", "brand");
      connection.DisconnectTcp();
    }

    public void SetMac(string Mac)
    {

      GCConnect connection = new GCConnect();

      connection.ConnectTcp(Address, 4998);
      connection.RunCommand("setmac," + Mac + "\r", "setmac");
      connection.DisconnectTcp();
    }

    /// <summary>
    /// Sends the MAC and the brand fields together in one command.
    /// </summary>
    public void SetMac(string Mac, string make, string model, string host)
    {

      GCConnect connection = new GCConnect();

      connection.ConnectTcp(Address, 4998);
      connection.RunCommand("setmac," + Mac + "," + make + "," + model + "," + host + "\r", "setmac");
      connection.DisconnectTcp();
    }

    public override bool IsWifi()
    {
      return DeviceID == FLEXWF;
    }
    public bool IsEthernet()
    {
      return DeviceID == FLEXIP;
    }

    public bool IsPOE()
    {
      if (string.IsNullOrWhiteSpace(PCB)) return false;


      return PCB.Contains("025-0035");
    }

    public override bool HasPOEOption()
    {
      // Offered for every Ethernet unit, whether or not IsPOE matches.
      return IsEthernet();
    }

    public void Format()
    {
      // Posts the Format request to the unit with a null body.
      new Format().Post(Address, null);
    }



    public override Learner GetNewLearner()
    {

      Learner learner = new iTachLearner();
      // Returns null when the learner cannot connect, so callers must check for it.
      if (!learner.Connect(this)) return null;
      return learner;

    }

  }
}
