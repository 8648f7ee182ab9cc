/*
 * Shows a button device as a tap sensor by pairing it with a CPLLCSDKDeviceButton entity. The
 * constructor fixes the prompts and defaults so that only the screen prompt is offered, and
 * tapping from a room tile is the default. A configuration apply that leaves eDict empty builds
 * the entity's attributes, actions, events and initialization, raises the definition change, and
 * starts polling if the device supports it. Trigger fires the entity's event, and disposal goes
 * through onWrapDispose.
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
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension
    {
        private SOLNOTECButtonDevice _device;
        private CPLLCSDKDeviceButton _entity;

        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = false) : base(owner, device.ID)
        {
            base.Device = device;
            Device = device;
            Base = this;
            base.Entity = this;
            // This is assigned before Entity exists. onWrapDispose uses a null check, so disposing
            // before the entity is created does nothing.
            disposeWrapper = onWrapDispose;
            _module = GetType().Name;
            // configuration
            isTesting = testing;
            Settings.isTesting = testing;
            // ui
            UxCategory = DeviceUxCategory.Sensor;
            Settings.ui = "Tap";
            Settings.isDevice = true;
            // Keeps a cover type that is already set, otherwise uses "Tap". The close text always
            // mirrors the resulting cover type.
            Settings.coverType = string.IsNullOrEmpty(Settings.coverType) ? "Tap" : Settings.coverType;
            Settings.textClose = Settings.coverType;
            // Of all the prompts, only the screen prompt is enabled. Click, fields, PIN, auto,
            // feedback, tile-only, polling and icons are all hidden.
            Settings.promptScreen = true;
            Settings.promptClick = false;
            Settings.promptFields = false;
            Settings.promptPin = false;
            Settings.promptAuto = false;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = false;
            Settings.promptPolling = false;
            Settings.promptIcons = false;
            // The defaults are click on, feedback off, room on, home off, tile-only on and no auto
            // action.
            Settings.defClick = true;
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = true;
            Settings.defAuto = "No Auto";
            Settings.hasActions = true;
            Settings.hasEvents = true;
            Settings.hasClick = true;
            Settings.hasTileOnly = true;
            Settings.hasPin = false;
            Entity = new CPLLCSDKDeviceButton(Base, Device);
            Entity.establishAttributes(ApplyConfigurationItems);
            Entity.establishProperties();
        }

        private SOLNOTECButtonDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        private CPLLCSDKDeviceButton Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public override string ToString()
        {
            return $"(CPLLCSDKPairedButton){Device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"CPLLCSDKPairedButton.updateDevice({Device.Name}, ...)");
            // The cast throws if a device of another type is passed in.
            Device = (SOLNOTECButtonDevice)device;
        }

        public override void Link()
        {
            onConsole?.Invoke($"{GetType().Name}.Link({Device.Name}, {isTesting})");
            _name = Device.Name;
            Entity.onConsole = toConsole;
            Entity.onException = onException;
            Entity.Link();
        }

        public override void Trigger(string user)
        {
            // The user argument is only logged. Every call fires the entity's event the same way.
            onConsole?.Invoke($"CPLLCSDKPairedButton.Trigger({Device.Name}, {user})");
            Entity.triggerEvent();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).ApplyConfigurationItems({action}, {stepId})");
            if (stepId == "Control") return null; // allow Control Programs to send Configuration Items. ignore.
            base.ApplyConfigurationItems(action, stepId, values);
            // With no field errors the entity is completed in order, and polling starts after
            // onEnd for devices that report hasPolling.
            if (eDict.Count == 0)
            {
                Entity.RetrieveAttributes();
                Entity.establishActions();
                Entity.establishEvents();
                Entity.handleInitialization();
                base.RaiseDefinitionChangedEvent();
                onEnd();
                if (Device.hasPolling) { Device.pollingUpdate(); }
            }
            return handleApplyConfigurationItemsReturn();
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
        /// Disposes the entity only if it has been created.
        /// </summary>
        private void onWrapDispose()
        {
            Entity?.Dispose();
        }

    }
}
