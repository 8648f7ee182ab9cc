/*
 * Acts as the host for the tests. It builds a Platform from empty creation args and resources and
 * packs item ids and values into the dictionary Apply takes. It links by applying Connect on the
 * link step with the host, port, the fixed username "user", a password and the debug flag. Until
 * polls a condition up to 100 times, 50 ms apart, and then asserts it, so it gives background
 * socket work about five seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Lutron.HomeWorksIllumination.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the tests do as the host.
static class Host
{
    public const DataDrivenConfigurationController.ApplyConfigurationAction Apply = DataDrivenConfigurationController.ApplyConfigurationAction.Apply;

    public static Platform NewPlatform() => new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources());

    public static Dictionary<string, DriverEntityValue?> Values(params (string id, object value)[] values)
    {
        var result = new Dictionary<string, DriverEntityValue?>();
        // Each value is wrapped in a non-null DriverEntityValue; a repeated id keeps its last
        // value.
        foreach (var (id, value) in values) result[id] = new DriverEntityValue { Value = value };
        return result;
    }

    public static ConfigurationItemErrors Link(Platform platform, string host, int port, string password, string debug = "No")
    {
        return platform.ConfigurationController.Apply(DataDrivenConfigurationController.ApplyConfigurationAction.Connect, CPLLCIO.STEP_LINK,
            Values((CPLLCIO.STEP_HOST, host), (CPLLCIO.STEP_PORT, port), (CPLLCIO.STEP_USERNAME, "user"), (CPLLCIO.STEP_PASSWORD, password), (CPLLCIO.DEBUG, debug)));
    }

    public static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        Assert.True(condition());
    }
}
