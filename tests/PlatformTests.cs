/*
 * Tests linking to a processor and the item checks in CPLLCIO.apply. The link test covers a right
 * and a wrong login, a port with nothing listening, and an empty host. It uses one processor
 * across separate platforms and captures console output to see the debug trace. The apply test
 * feeds values of the wrong type, out of range or for a read-only item and reads back what was
 * kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using HomeWorksProcessor;
using SOLNOTEC.Device;
using Xunit;

public class PlatformTests
{
    [Fact]
    public void LinksOnlyWithTheRightLoginToAProcessorThatAnswers()
    {
        var processor = new Processor(0, "user", "secret");
        var console = new StringWriter();
        var output = Console.Out;
        // Console output is captured to check the debug trace that the "Yes" flag enables; finally
        // restores it even when an assert fails.
        Console.SetOut(console);
        try
        {
            using (var platform = Host.NewPlatform())
            {
                Assert.Null(Host.Link(platform, "127.0.0.1", processor.Port, "secret", "Yes"));
                // The login goes as "username, password", as the processor compares it.
                Assert.Contains("user, secret", processor.Received);
                // After login, the driver subscribes to level reports without blocking the link.
                Host.Until(() => processor.Received.Contains("DLMON"));
                Assert.Equal(new[] { "HomeWorksLight1" }, platform.Devices.Keys);
                Assert.Contains("linkSite", console.ToString());
                Assert.Contains("SOLNOTECHomeWorks.Link", console.ToString());
            }
            console.GetStringBuilder().Clear();
            using (var platform = Host.NewPlatform())
            {
                var errors = Host.Link(platform, "127.0.0.1", processor.Port, "wrong");
                // A wrong login fails both credential items, offers no light and writes no
                // linkSite trace.
                Assert.Equal(new[] { CPLLCIO.STEP_USERNAME, CPLLCIO.STEP_PASSWORD }, errors.Keys);
                Assert.Empty(platform.Devices);
                Assert.DoesNotContain("linkSite", console.ToString());
            }
        }
        finally
        {
            Console.SetOut(output);
        }
        // Starting and then stopping a listener gives a port with nothing listening, so the
        // connection is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using (var platform = Host.NewPlatform())
        {
            Assert.Equal($"Cannot connect to 127.0.0.1:{port}", Host.Link(platform, "127.0.0.1", port, "secret")[CPLLCIO.STEP_HOST]);
        }
        var received = processor.Received.Count;
        using (var platform = Host.NewPlatform())
        {
            Assert.Equal("Host is required", Host.Link(platform, "", processor.Port, "secret")[CPLLCIO.STEP_HOST]);
        }
        // An empty host is rejected before any connection, so the processor receives no new line.
        Assert.Equal(received, processor.Received.Count);
    }

    [Fact]
    public void ApplyKeepsWritableValuesAndChecksRequiredItemsAndRanges()
    {
        var io = new CPLLCIO("Model", "1.0");
        io.establishIP("", 23, "", "", false);
        io.addLM("https://wiki.example/");
        io.addNumber("Timeout", "Timeout", "Link Timeout", 1, 1, 500, true, false);
        CPLLCIO.fillIn(io.Args.Definition.Items);
        var errors = new Dictionary<string, string>();
        io.apply(Host.Values((CPLLCIO.STEP_PORT, 70000), ("Timeout", "soon"), ("LearnMore", "elsewhere")), errors);
        // A missing host, port 70000 and the text "soon" for a number each give an error.
        Assert.Equal(new[] { CPLLCIO.STEP_HOST, CPLLCIO.STEP_PORT, "Timeout" }, errors.Keys);
        // LearnMore keeps the link it was given, so the write to it was not taken.
        Assert.Equal("https://wiki.example/", io.getString("LearnMore"));
        errors.Clear();
        io.apply(Host.Values((CPLLCIO.STEP_HOST, "hw"), (CPLLCIO.STEP_PORT, "2323"), ("Timeout", 500)), errors);
        Assert.Empty(errors);
        // A port given as the text "2323" is accepted and read back as a number; 500 is accepted
        // for Timeout.
        Assert.Equal(2323, io.getLong(CPLLCIO.STEP_PORT));
    }
}
