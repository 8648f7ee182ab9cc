using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class SOLNOTECRelayAsLight : SOLNOTECLightDevice
    {
        private SOLNOTECRelayDevice _relay;

        public SOLNOTECRelayAsLight(SOLNOTECRelayDevice relay)
        {
            Relay = relay;
            // Identity and polling limits are copied once. Later changes on the relay reach this
            // light only through sync, and only for the fields sync copies.
            ID = relay.ID;
            Name = relay.Name;
            Manufacturer = relay.Manufacturer;
            Model = relay.Model;
            SerialNumber = relay.SerialNumber;
            Address = relay.Address;
            hasPolling = relay.hasPolling;
            pollingSeconds = relay.pollingSeconds;
            pollingMin = relay.pollingMin;
            pollingMax = relay.pollingMax;
            isDimmable = false;
            // Marked as initialized and non-dimmable at once, since the relay's state is copied by
            // the sync call that follows.
            isInitialized = true;
            onConsole = relay.onConsole;
            sync();
        }
        
        public SOLNOTECRelayDevice Relay
        {
            get { return _relay; }
            private set { _relay = value; }
        }

        public void sync()
        {
            onConsole?.Invoke($"SOLNOTECRelayAsLight.sync({Relay.Name}, {Relay.isOn})");
            Name = Relay.Name;
            isOn = Relay.isOn;
            isAvailable = Relay.isAvailable;
            // The level is derived from the on state, 1 when on and 0 when off.
            I = Relay.isOn ? 1 : 0;
        }

        public override void setOn() 
        {
            onConsole?.Invoke($"SOLNOTECRelayAsLight.setOn() {Name}");
            Relay.setOn(); 
        }

        public override void setOff() 
        {
            onConsole?.Invoke($"SOLNOTECRelayAsLight.setOff() {Name}");
            Relay.setOff(); 
        }

        public override void setI() 
        { 
            onConsole?.Invoke($"SOLNOTECRelayAsLight.setI({Name}, {I})");
            // Any positive level switches the relay on, and zero or below switches it off. For
            // example, I = 50 gives setOn, while I = 0 gives setOff.
            if (I > 0) Relay.setOn(); else Relay.setOff();
        }

        public override void pollingUpdate() 
        {
            onConsole?.Invoke($"SOLNOTECRelayAsLight.pollingUpdate() {Name}");
            Relay.pollingUpdate(); 
        }

    }
}
