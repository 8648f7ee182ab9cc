/*
 * Wraps an appliance device as a paired platform extension, while a CPLLCSDKDeviceAppliance entity
 * does the entity work. The constructor picks the appliance type and icon from the device name,
 * creates the entity and hands it ApplyConfigurationItems as its configuration callback. Each
 * configuration apply that leaves eDict empty finishes the entity in a fixed order: attributes,
 * actions, events, initialization, a definition-changed event, then onEnd and onApplied. Link
 * copies the device name and passes the console and exception handlers to the entity before
 * linking it.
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
    public class CPLLCSDKPairedAppliance : CPLLCSDKPlatformExtension
    {
        private SOLNOTECApplianceDevice _device;
        private CPLLCSDKDeviceAppliance _entity;
        /// <summary>
        /// Invoked with this extension after every configuration apply that has no field errors.
        /// </summary>
        public Action<CPLLCSDKPairedAppliance> onApplied;

        public CPLLCSDKPairedAppliance(CPLLCSDKPlatform owner, SOLNOTECApplianceDevice device, bool testing = false) : base(owner, device.ID)
        {
            // The base class receives the device as its general type, while this class keeps the
            // typed reference that the entity and the name logic use.
            base.Device = device;
            Device = device;
            // Base is the owner passed to the entity, so the entity reports back through this
            // extension.
            Base = this;
            base.Entity = this;
            _module = GetType().Name;
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Appliance;
            // The UI kind copies the chosen type, so both follow the name mapping below.
            onPair(device.Name, out Settings.type, out Settings.icon);
            Settings.ui = Settings.type;
            Settings.isDevice = true;
            Settings.hasEvents = true;
            Entity = new CPLLCSDKDeviceAppliance(Base, Device);
            // Disposing this extension disposes the entity through this wrapper.
            disposeWrapper = Entity.Dispose;
            Entity.establishAttributes(ApplyConfigurationItems);
            Entity.establishProperties();
        }

        private SOLNOTECApplianceDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        private CPLLCSDKDeviceAppliance Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public override string ToString()
        {
            return $"(CPLLCSDKPairedAppliance){Device.Name}";
        }

        private static void onPair(string name, out string type, out string icon)
        {
            // The name is lowercased and every "(chm)" is removed, but spaces are kept.
            // "Dryer(CHM)" becomes "dryer" and maps to Dryer, while "Dryer (CHM)" becomes "dryer "
            // and falls to Appliance. A null name also gives Appliance.
            string key = (name ?? string.Empty).ToLowerInvariant().Replace("(chm)", string.Empty);
            switch (key)
            {
                case "dryer":
                case "drier":
                    type = "Dryer";
                    icon = "Dryer";
                    return;
                case "wd8000fae":
                case "dishwasher":
                    type = "Dishwasher";
                    icon = "Dishwasher";
                    return;
                case "microwave":
                    type = "Microwave";
                    icon = "Microwave";
                    return;
                case "refrigerator":
                    type = "Refrigerator";
                    icon = "Refrigerator";
                    return;
                case "washer":
                    type = "Washer";
                    icon = "Washer";
                    return;
                case "oven":
                    type = "Oven";
                    icon = "Oven";
                    return;
                default:
                    type = "Appliance";
                    icon = "Appliance";
                    return;
            }
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"CPLLCSDKPairedAppliance.updateDevice({Device.Name}, ...)");
            // The cast throws if a device of another type is passed in.
            Device = (SOLNOTECApplianceDevice)device;
        }

        public override void Link()
        {
            onConsole?.Invoke($"{GetType().Name}.Link({Device.Name}, {isTesting})");
            // The display name is refreshed from the device on each Link.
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
            // An empty eDict means no configuration errors. Attributes are read before actions and
            // events are built from them, and the definition-changed event comes last so the
            // platform sees the finished definition.
            if (eDict.Count == 0)
            {
                Entity.RetrieveAttributes();
                Entity.establishActions();
                Entity.establishEvents();
                Entity.handleInitialization();
                base.RaiseDefinitionChangedEvent();
                onEnd();
                onApplied?.Invoke(this);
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

        /// <summary>
        /// Returns whatever the entity's alert returns for the given name.
        /// </summary>
        public bool alert(string name)
        {
            onConsole?.Invoke($"CPLLCSDKPairedAppliance.alert({Device.Name}, {name}");
            return Entity.alert(name);
        }
    }
}
