/*
 * Shows a relay device as a binary sensor by pairing it with a CPLLCSDKDeviceRelay entity. The
 * constructor sets the sensor category and UI kind, creates the entity and gives it
 * ApplyConfigurationItems as its configuration callback. After a configuration apply that leaves
 * eDict empty, the entity is completed and refreshed, the definition change is raised, and polling
 * starts if the device supports it. Update, onInitialize and onUpdate pass straight through to the
 * entity.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice _device;
        private CPLLCSDKDeviceRelay _entity;

        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            base.Device = device;
            Device = device;
            Base = this;
            base.Entity = this;
            _module = GetType().Name;
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Sensor;
            Settings.ui = "BinarySensor";
            Settings.isDevice = true;
            // The entity is built from the device set above, and disposing this extension disposes
            // it.
            Entity = new CPLLCSDKDeviceRelay(Base, Device);
            disposeWrapper = Entity.Dispose;
            Entity.establishAttributes(ApplyConfigurationItems);
            Entity.establishProperties();
        }

        private SOLNOTECRelayDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        private CPLLCSDKDeviceRelay Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public override string ToString()
        {
            return $"(CPLLCSDKPairBinarySensor){Device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"CPLLCSDKPairedBinarySensor.updateDevice({Device.Name}, ...)");
            // The cast throws if a device of another type is passed in.
            Device = (SOLNOTECRelayDevice)device;
        }

        public override void Link()
        {
            onConsole?.Invoke($"{GetType().Name}.Link({Device.Name}, {isTesting})");
            _name = Device.Name;
            Entity.onConsole = toConsole;
            Entity.onException = onException;
            Entity.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).ApplyConfigurationItems({action}, {stepId})");
            if (stepId == "Control") return null; // allow Control Programs to send Configuration Items. ignore.
            base.ApplyConfigurationItems(action, stepId, values);
            // With no field errors the entity is built in order. Unlike the appliance wrapper,
            // update runs before the definition-changed event, so the current relay state is in
            // place when the definition is published.
            if (eDict.Count == 0)
            {
                Entity.RetrieveAttributes();
                Entity.establishActions();
                Entity.establishEvents();
                Entity.handleInitialization();
                Entity.update();
                base.RaiseDefinitionChangedEvent();
                onEnd();
                // Polling starts only after onEnd, and only for devices that report hasPolling.
                if (Device.hasPolling) { Device.pollingUpdate(); }
            }
            return handleApplyConfigurationItemsReturn();
        }

        public override void Update()
        {
            Entity.update();
        }

        public override void onInitialize()
        {
            Entity.updateUIInitialize();
        }

        public override void onUpdate()
        {
            Entity.updateUI();
        }
    }
}
