using System;
using System.Text.RegularExpressions;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.Device.Lutron
{
    // A light at a processor address. Commands go to the processor; its state changes only by its reports.
    public class HomeWorksLight : SOLNOTECLightDevice
    {
        public static readonly string[] types = { "Dimmer", "Switch" };
        private readonly SOLNOTECHomeWorks work;

        public HomeWorksLight(SOLNOTECHomeWorks work, string id)
        {
            this.work = work;
            ID = id;
            Name = id;
        }

        // Empty when the address and type are taken, else the error; a type error starts with ND_ADDRESS_LIGHT_ERROR.
        public string setAddress(string address, string type)
        {
            if (!Regex.IsMatch(address, @"^\[\d\d(:\d\d){1,4}\]$")) return $"{address} is not an address such as [01:04:10:01:02]";
            if (Array.IndexOf(types, type) < 0) return CPLLCSDKPlatform.ND_ADDRESS_LIGHT_ERROR + string.Join(", ", types);
            Address = address;
            isDimmable = type == types[0];
            pollingUpdate();
            work.offer();
            return string.Empty;
        }

        public override void setOn()
        {
            fade(100);
        }

        public override void setOff()
        {
            fade(0);
        }

        // A switch goes only to 0 or 100.
        public override void setI()
        {
            fade(isDimmable ? I : I > 0 ? 100 : 0);
        }

        private void fade(int level)
        {
            work.send($"FADEDIM, {level}, 1, 0, {Address}");
        }

        public override void pollingUpdate()
        {
            work.send($"RDL, {Address}");
        }
    }
}
