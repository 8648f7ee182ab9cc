/*
 * Runs a processor on a free loopback port, links a platform to it and pairs the offered light.
 * The test checks the light's On, Level and Off actions against the levels the processor reports
 * back. It also checks that bad pairings are rejected per item and offer no new light, that
 * relinking keeps existing wrappers, and how setAddress accepts an address and a type.
 */
using HomeWorksProcessor;
using SOLNOTEC.Device.Lutron;
using SOLNOTEC.SDK.Platform;
using Xunit;

public class LightTests
{
    [Fact]
    public void PairsTheOfferedLightThenSwitchesAndDimsItByTheReports()
    {
        var processor = new Processor(0, "user", "secret");
        using var platform = Host.NewPlatform();
        // A successful link offers one unpaired light under the id HomeWorksLight1.
        Host.Link(platform, "127.0.0.1", processor.Port, "secret");
        var light = (CPLLCSDKPairedLight)platform.Devices["HomeWorksLight1"];
        var pair = Host.Values((CPLLCSDKPlatform.ND_ADDRESS_BUTTON, "[01:04:10:01:02]"), (CPLLCSDKPlatform.ND_ADDRESS_LIGHT, "Dimmer"));
        Assert.Null(light.ConfigurationController.Apply(Host.Apply, null, pair));
        // Pairing makes the driver ask the processor for the address's current level.
        Host.Until(() => processor.Received.Contains("RDL, [01:04:10:01:02]"));
        var properties = light.Entity.Properties;
        light.Entity.Actions["On"](null);
        Host.Until(() => (int)properties["level"] == 100 && (bool)properties["isOn"]);
        // The command carries level 100 and the light's address, which the processor stores and
        // echoes as a DL report.
        Host.Until(() => processor.Received.Contains("FADEDIM, 100, 1, 0, [01:04:10:01:02]"));
        light.Entity.Actions["Level"](40);
        Host.Until(() => (int)properties["level"] == 40);
        light.Entity.Actions["Off"](null);
        Host.Until(() => (int)properties["level"] == 0 && !(bool)properties["isOn"]);

        // Pairing HomeWorksLight1 made the platform offer HomeWorksLight2.
        var next = (CPLLCSDKPairedLight)platform.Devices["HomeWorksLight2"];
        var errors = next.ConfigurationController.Apply(Host.Apply, null, Host.Values((CPLLCSDKPlatform.ND_ADDRESS_BUTTON, "hall"), (CPLLCSDKPlatform.ND_ADDRESS_LIGHT, "")));
        // An empty type is rejected on the light item only.
        Assert.Equal(new[] { CPLLCSDKPlatform.ND_ADDRESS_LIGHT }, errors.Keys);
        errors = next.ConfigurationController.Apply(Host.Apply, null, Host.Values((CPLLCSDKPlatform.ND_ADDRESS_BUTTON, "hall"), (CPLLCSDKPlatform.ND_ADDRESS_LIGHT, "Switch")));
        // "hall" is not a bracketed address, so only the button item fails.
        Assert.Equal(new[] { CPLLCSDKPlatform.ND_ADDRESS_BUTTON }, errors.Keys);
        Assert.False(platform.Devices.ContainsKey("HomeWorksLight3"));
        // An address with no type pairs, and the light gets no Level action.
        Assert.Null(next.ConfigurationController.Apply(Host.Apply, null, Host.Values((CPLLCSDKPlatform.ND_ADDRESS_BUTTON, "[01:04:10:01:03]"))));
        Assert.False(next.Entity.Actions.ContainsKey("Level"));

        Host.Link(platform, "127.0.0.1", processor.Port, "secret");
        // Relinking keeps the existing wrapper and adds no light: 1 and 2 paired plus the offered
        // 3.
        Assert.Same(light, platform.Devices["HomeWorksLight1"]);
        Assert.Equal(3, platform.Devices.Count);
    }

    [Fact]
    public void SetAddressTakesOnlyAnAddressAndAKnownType()
    {
        var light = new HomeWorksLight(new SOLNOTECHomeWorks(), "HomeWorksLight1");
        // "[1:4]" passes the type check; a non-bracketed address still returns some error text.
        Assert.False(light.setAddress("[1:4]", "Dimmer").StartsWith(CPLLCSDKPlatform.ND_ADDRESS_LIGHT_ERROR));
        Assert.NotEmpty(light.setAddress("hall", "Dimmer"));
        Assert.StartsWith(CPLLCSDKPlatform.ND_ADDRESS_LIGHT_ERROR, light.setAddress("[01:04:10:01:02]", "Fan"));
        Assert.StartsWith(CPLLCSDKPlatform.ND_ADDRESS_LIGHT_ERROR, light.setAddress("[01:04:10:01:02]", null));
        // Rejected calls leave Address unset; an empty return means accepted.
        Assert.Null(light.Address);
        Assert.Empty(light.setAddress("[01:04:10:01:02]", "Switch"));
        Assert.Equal("[01:04:10:01:02]", light.Address);
        Assert.False(light.isDimmable);
    }
}
