// Plays the agent's part: starts the plug-in, then measures or captures as the first argument says.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Torritix.Client.Framework.Agent;
using Torritix.TrustedDevice.Agent.Plugin.BIOSDriver;
using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.DataObjects;

// InitializePlugin runs before either call, in the same order the tests use, and only one plug-in
// instance serves the whole run.
var plugin = new BiosDriverPlugin(new StandInAgent());
plugin.InitializePlugin();
var indented = new JsonSerializerOptions { WriteIndented = true };
try
{
    // Measure needs exactly nine arguments. They are the verb, the request JSON path and the PEM
    // path, then the image id, BIOS version, service tag, hardware id, auth data and nonce. The
    // PEM is passed as the file's text, not its path.
    if (args.Length == 9 && args[0] == "measure")
    {
        var request = JsonSerializer.Deserialize<BiosInformationResponseList>(File.ReadAllText(args[1]));
        var results = plugin.GetBiosResults(request, args[3], args[4], args[5], args[6], args[7],
            File.ReadAllText(args[2]), args[8]);
        Console.WriteLine(JsonSerializer.Serialize(results, indented));
    }
    else if (args.Length == 3 && args[0] == "capture")
    {
        // The address is parsed as bare hex, so FFFF0000 gives 4294901760. A 0x prefix makes Parse
        // throw FormatException, which ends in exit code 1.
        var start = ulong.Parse(args[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        var captured = plugin.CaptureImage(start, new ImageStore(args[2]),
            (sender, e) => Console.WriteLine("Captured " + e.ImagePath));
        Console.WriteLine(JsonSerializer.Serialize(captured, indented));
    }
    else
    {
        Console.Error.WriteLine("usage: measure REQUEST.json PUBLIC.pem IMAGE-ID BIOS-VERSION SERVICE-TAG HARDWARE-ID AUTH-DATA NONCE");
        Console.Error.WriteLine("       capture START-ADDRESS FOLDER   (address in hex, such as FFFF0000)");
        return 2;
    }
}
catch (Exception exc)
{
    // Exit codes are 0 on success, 1 for any exception (name and message only, no stack) and 2 for
    // bad usage.
    Console.Error.WriteLine(exc.GetType().Name + ": " + exc.Message);
    return 1;
}
return 0;
