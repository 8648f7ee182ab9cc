// The host's part: links the platform to a processor, pairs lights at the given addresses, then switches and dims them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Lutron.HomeWorksIllumination.Platform;
using SOLNOTEC.SDK.Platform;

// Null errors print as "ok"; otherwise each pair prints as "key: value", joined with "; ".
static string show(ConfigurationItemErrors errors) => errors == null ? "ok" : string.Join("; ", errors.Select(e => $"{e.Key}: {e.Value}"));
static DriverEntityValue? value(object value) => new DriverEntityValue { Value = value };
// Runs one host action on the light, pauses, then prints the light's isOn and level from its
// Properties.
static void act(CPLLCSDKPairedLight light, string name, object value)
{
    // Looking up a name that is not in Actions throws KeyNotFoundException, so optional actions
    // must be checked first.
    light.Entity.Actions[name](value);
    // The action only sends a command and returns. The half-second pause gives the new state time
    // to reach Properties before they are printed.
    Thread.Sleep(500);
    Console.WriteLine($"{light.ID} {name} {value}: isOn {light.Entity.Properties["isOn"]}, level {light.Entity.Properties["level"]}");
}

// The `using` declaration disposes the platform when the program ends.
using var platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources());
// The first four arguments are host, port, username and password, and fewer than four throws. The
// port stays a string; CPLLCIO.getLong later converts it with Convert.ToInt64, so "23" becomes 23.
var link = new Dictionary<string, DriverEntityValue?>
{
    [CPLLCIO.STEP_HOST] = value(args[0]),
    [CPLLCIO.STEP_PORT] = value(args[1]),
    [CPLLCIO.STEP_USERNAME] = value(args[2]),
    [CPLLCIO.STEP_PASSWORD] = value(args[3]),
};
Console.WriteLine("link: " + show(platform.ConfigurationController.Apply(DataDrivenConfigurationController.ApplyConfigurationAction.Connect, CPLLCIO.STEP_LINK, link)));
// The remaining arguments come in address and load-type pairs, and an odd argument left over is
// skipped. With seven arguments, i=4 pairs args[4] and args[5], then i=6 fails 7<7 and the loop
// stops.
for (int i = 4; i + 1 < args.Length; i += 2)
{
    // Each pair needs a light that has no address yet. First throws if none is listed.
    var light = platform.Devices.Values.OfType<CPLLCSDKPairedLight>().First(l => l.Light.Address == null);
    var pair = new Dictionary<string, DriverEntityValue?>
    {
        [CPLLCSDKPlatform.ND_ADDRESS_BUTTON] = value(args[i]),
        [CPLLCSDKPlatform.ND_ADDRESS_LIGHT] = value(args[i + 1]),
    };
    var errors = light.ConfigurationController.Apply(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, null, pair);
    Console.WriteLine($"{light.ID} {args[i]}: {show(errors)}");
    if (errors != null) continue;
    act(light, "On", null);
    // Level exists only on a dimmable light, so a Switch is only turned on.
    if (light.Entity.Actions.ContainsKey("Level")) act(light, "Level", 40);
}
