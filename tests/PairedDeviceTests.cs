/*
 * Tests each paired wrapper against plain devices without a processor. Scenes records button-list
 * presses and Relay counts polls, so effects at the device can be asserted. Events subscribes
 * before Link, so events raised while linking are also caught.
 */
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;
using Xunit;

public class PairedDeviceTests
{
    class Scenes : SOLNOTECListButtonsDevice
    {
        public readonly List<string> Presses = new List<string>();

        /// <summary>
        /// A press of row 0 with values "1" and "2" is recorded as "0: 1 2".
        /// </summary>
        public override void setPress(int index, string[] values) => Presses.Add($"{index}: {string.Join(" ", values)}");
    }

    class Relay : SOLNOTECRelayDevice
    {
        public int Polls;

        public override void pollingUpdate() => Polls++;
    }

    /// <summary>
    /// The first cell of each row is its label and the rest are the values sent when it is pressed.
    /// </summary>
    static readonly string[][] rows = { new[] { "Movie", "1", "2" }, new[] { "Off", "9" } };

    static List<string> Events(CPLLCSDKPlatformExtension paired)
    {
        var events = new List<string>();
        // Trim drops the trailing space left by a null value, so "Pressed" and "DefinitionChanged"
        // compare exactly.
        paired.onEvent = (name, value) => events.Add($"{name} {value}".Trim());
        paired.Link();
        return events;
    }

    [Fact]
    public void ButtonRaisesPressedOnTriggerAndOnItsPressAction()
    {
        using var platform = Host.NewPlatform();
        var button = new CPLLCSDKPairedButton(platform, new SOLNOTECButtonDevice { ID = "1", Name = "Bell" });
        var events = Events(button);
        // Applying with no values succeeds and leaves the defaults Home "No" and Room "Yes".
        Assert.Null(button.ConfigurationController.Apply(Host.Apply, null, null));
        Assert.Equal("No", button.Entity.Properties["Home"]);
        Assert.Equal("Yes", button.Entity.Properties["Room"]);
        button.Trigger("user");
        button.Entity.Actions["Press"](null);
        // Trigger and the Press action each raise one Pressed event.
        Assert.Equal(2, events.Count(e => e == "Pressed"));
    }

    [Fact]
    public void ButtonListSendsTheRowsValuesAndRaisesPressesAtTheDevice()
    {
        using var platform = Host.NewPlatform();
        var device = new Scenes { ID = "2", Name = "Scenes" };
        var list = new CPLLCSDKPairedButtonList(platform, device);
        var events = Events(list);
        list.setItems(rows);
        Assert.Equal(new[] { "Movie", "Off" }, list.Entity.Properties["Items"]);
        Assert.Null(list.ConfigurationController.Apply(Host.Apply, null, null));
        list.press(0);
        // Row 2 does not exist among the two rows, so only the press of row 0 reaches the device.
        list.press(2);
        Assert.Equal(new[] { "0: 1 2" }, device.Presses);
        // A press reported from the device raises Pressed with the row index as its value.
        list.pressedAtDevice(1);
        Assert.Contains("Pressed 1", events);
        list.setItems(new[] { new[] { "", "3" } });
        // A blank label is replaced by a 1-based name: row 0 becomes "item 1".
        Assert.Equal(new[] { "item 1" }, list.Entity.Properties["Items"]);
        // Across both item sets and the apply, DefinitionChanged is raised twice.
        Assert.Equal(2, events.Count(e => e == "DefinitionChanged"));
    }

    [Fact]
    public void InterlockListKeepsTheLastPressedRowCurrent()
    {
        using var platform = Host.NewPlatform();
        CPLLCSDKDeviceListInterlock interlock = null;
        // The last argument builds the interlock; the test keeps the instance so it can read
        // Current.
        var list = new CPLLCSDKPairedButtonList(platform, new Scenes { ID = "3", Name = "Modes" }, "Tap", "mode", rows, 10, false, (owner, device, item, number) => interlock = new CPLLCSDKDeviceListInterlock(owner, device, item, number));
        list.Link();
        Assert.Null(list.ConfigurationController.Apply(Host.Apply, null, null));
        // Nothing is current before any press.
        Assert.Equal("", interlock.Current);
        list.press(1);
        // Pressing row 1 makes its label current.
        Assert.Equal("Off", interlock.Current);
        interlock.setMode("Movie");
        Assert.Equal("Movie", interlock.Current);
        interlock.setMode("Party");
        // setMode with a label that is not in the rows clears Current to "".
        Assert.Equal("", interlock.Current);
    }

    [Fact]
    public void ApplianceTakesItsTypeFromItsNameAndAlertsOnceLinked()
    {
        using var platform = Host.NewPlatform();
        // The type and icon come from the name: "Dishwasher(CHM)" gives Dishwasher, "Dryer" gives
        // Dryer, and the unmatched "Range" falls back to Appliance.
        foreach (var (name, type) in new[] { ("Dishwasher(CHM)", "Dishwasher"), ("Dryer", "Dryer"), ("Range", "Appliance") })
        {
            var settings = new CPLLCSDKPairedAppliance(platform, new SOLNOTECApplianceDevice { ID = name, Name = name }).Settings;
            Assert.Equal((type, type), (settings.type, settings.icon));
        }
        var device = new SOLNOTECApplianceDevice { ID = "4", Name = "Washer" };
        var appliance = new CPLLCSDKPairedAppliance(platform, device);
        var applied = 0;
        appliance.onApplied = paired => applied++;
        var events = new List<string>();
        appliance.onEvent = (name, value) => events.Add($"{name} {value}");
        Assert.Null(appliance.ConfigurationController.Apply(Host.Apply, null, null));
        // onApplied ran once for the one successful apply.
        Assert.Equal(1, applied);
        device.isOn = true;
        device.status = "Rinse";
        appliance.Update();
        Assert.Equal((true, "Rinse"), ((bool)appliance.Entity.Properties["isOn"], appliance.Entity.Properties["status"]));
        // Before Link, alert returns false.
        Assert.False(appliance.alert("Door open"));
        appliance.Link();
        // Even once linked, empty text raises no alert.
        Assert.False(appliance.alert(""));
        Assert.True(appliance.alert("Door open"));
        // Only the one accepted alert reached the host, carrying its text.
        Assert.Equal(new[] { "Alert Door open" }, events.Where(e => e.StartsWith("Alert")));
    }

    [Fact]
    public void BinarySensorShowsTheRelayAndPollsItOnce()
    {
        using var platform = Host.NewPlatform();
        var relay = new Relay { ID = "5", Name = "Door", isOn = true, hasPolling = true };
        var sensor = new CPLLCSDKPairedBinarySensor(platform, relay);
        sensor.Link();
        Assert.Null(sensor.ConfigurationController.Apply(Host.Apply, null, null));
        Assert.True((bool)sensor.Entity.Properties["isOn"]);
        // After Link and apply, the relay with hasPolling set was polled exactly once.
        Assert.Equal(1, relay.Polls);
        relay.isOn = false;
        // Update reads the relay again, so the new off state shows.
        sensor.Update();
        Assert.False((bool)sensor.Entity.Properties["isOn"]);
    }

    [Fact]
    public void RelayAsLightSwitchesTheRelay()
    {
        var relay = new Relay { ID = "6", Name = "Fan", isOn = true };
        var light = new SOLNOTECRelayAsLight(relay);
        Assert.Equal(("Fan", true, 1), (light.Name, light.isOn, light.I));
        light.setOff();
        Assert.False(relay.isOn);
        light.I = 30;
        light.setI();
        Assert.True(relay.isOn);
        light.I = 0;
        light.setI();
        Assert.False(relay.isOn);
        light.pollingUpdate();
        Assert.Equal(1, relay.Polls);
        relay.Name = "Fan 2";
        relay.isOn = true;
        // sync takes the relay's current name and on state again.
        light.sync();
        Assert.Equal(("Fan 2", true), (light.Name, light.isOn));
        using var platform = Host.NewPlatform();
        var paired = new CPLLCSDKPairedLight(platform, light);
        paired.Link();
        Assert.Null(paired.ConfigurationController.Apply(Host.Apply, null, null));
        relay.isOn = false;
        // Through the paired light's On action, the relay is switched on.
        paired.Entity.Actions["On"](null);
        Assert.True(relay.isOn);
    }
}
