using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.BaseClass
{
    // A device as a driver sees it. The virtual methods keep state; a system's subclass sends commands.
    public class SOLNOTECBaseDevice
    {
        public string ID, Name, URL, Manufacturer, Model, SerialNumber, Address;
        public bool hasPolling, isInitialized, isAvailable;
        public int pollingSeconds, pollingMin, pollingMax;
        public Action<string> onConsole;

        public virtual void pollingUpdate() { }
    }

    public class SOLNOTECLightDevice : SOLNOTECBaseDevice
    {
        public bool isDimmable, isOn;
        // Level, 0 to 100.
        public int I;

        public virtual void setOn()
        {
            isOn = true;
            I = 100;
        }

        public virtual void setOff()
        {
            isOn = false;
            I = 0;
        }

        public virtual void setI()
        {
            isOn = I > 0;
        }
    }

    public class SOLNOTECRelayDevice : SOLNOTECBaseDevice
    {
        public bool isOn;

        public virtual void setOn()
        {
            isOn = true;
        }

        public virtual void setOff()
        {
            isOn = false;
        }
    }

    public class SOLNOTECButtonDevice : SOLNOTECBaseDevice { }

    public abstract class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        // Sends the press of a row with the values that follow the row's name.
        public abstract void setPress(int index, string[] values);
    }

    public class SOLNOTECApplianceDevice : SOLNOTECBaseDevice
    {
        public bool isOn;
        public string status;
    }

    // What an entity needs of its wrapper: the host reads Properties, calls Actions and hears raiseEvent.
    public interface ICPLLCOwner
    {
        CPLLCSDKSettings Settings { get; }
        CPLLCIO nd { get; }
        DataDrivenConfigurationController ConfigurationController { get; set; }
        Dictionary<string, object> Properties { get; }
        Dictionary<string, Action<object>> Actions { get; }
        void raiseEvent(string name, object value);
    }
}
