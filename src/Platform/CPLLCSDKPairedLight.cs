/*
 * Wraps one light as a paired device for the host. The constructor sets the light settings, lets
 * onPairing add the system's items, then builds the entity, whose establishAttributes appends the
 * settings' items and routes the configuration controller to ApplyConfigurationItems here. A
 * configuration apply completes the entity only when neither the base nor onApplied leaves errors
 * in eDict. Update, onInitialize and onUpdate hand the refresh to the entity, which rewrites isOn
 * and level in Properties.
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
    // Paired wrapper for a light. onPairing adds the system's own items; onApplied checks them.
    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        private CPLLCSDKDeviceLight _entity;
        public Action<CPLLCSDKPairedLight> onApplied;

        public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice light, bool testing = false, Action<CPLLCSDKPairedLight> onPairing = null) : base(owner, light.ID)
        {
            base.Device = light;
            Light = light;
            Base = this;
            base.Entity = this;
            _module = GetType().Name;
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Lighting;
            Settings.ui = "Light";
            Settings.isDevice = true;
            Settings.hasActions = true;
            // onPairing runs before the entity is built, so its items come first and are still
            // covered by the entity's fillIn.
            onPairing?.Invoke(this);
            Entity = new CPLLCSDKDeviceLight(Base, Light);
            disposeWrapper = Entity.Dispose;
            // The configuration controller built here calls this class's ApplyConfigurationItems
            // override.
            Entity.establishAttributes(ApplyConfigurationItems);
            Entity.establishProperties();
        }

        public SOLNOTECLightDevice Light { get; private set; }

        private CPLLCSDKDeviceLight Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"CPLLCSDKPairedLight.updateDevice({Light.Name}, ...)");
            // Only Light changes; the entity keeps the device object it was built with.
            Light = (SOLNOTECLightDevice)device;
        }

        public override void Link()
        {
            onConsole?.Invoke($"{GetType().Name}.Link({Light.Name}, {isTesting})");
            _name = Light.Name;
            Entity.onConsole = toConsole;
            Entity.onException = onException;
            Entity.Link();
        }

        // onApplied runs when the configuration has no errors; the entity is built when it adds none.
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{GetType().Name}({Light.Name}).ApplyConfigurationItems({action}, {stepId})");
            if (stepId == "Control") return null; // allow Control Programs to send Configuration Items. ignore.
            base.ApplyConfigurationItems(action, stepId, values);
            // onApplied can add errors, such as a rejected address, so eDict is checked again
            // before the entity is completed.
            if (eDict.Count == 0) onApplied?.Invoke(this);
            if (eDict.Count == 0)
            {
                // Properties take the item values first. The actions, events and the initialized
                // flag follow, then the definition change is raised.
                Entity.RetrieveAttributes();
                Entity.establishActions();
                Entity.establishEvents();
                Entity.handleInitialization();
                base.RaiseDefinitionChangedEvent();
                onEnd();
            }
            // Null when eDict is empty, otherwise the collected errors.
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
