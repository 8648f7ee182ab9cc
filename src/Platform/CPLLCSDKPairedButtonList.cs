/*
 * Pairs a list-of-buttons device with a CPLLCSDKDeviceButtonList entity, which is either made by a
 * supplied factory or by default. Rows of string arrays can be set at any time. Before the first
 * error-free configuration apply, setItems only stores the rows; afterwards it also rebuilds the
 * entity's attributes, actions, events and UI and raises a definition change. A press inside the
 * entity comes back through onButtonPressed to doButtonPressed, which passes the index and that
 * row's values to the device. press and pressedAtDevice go the other way, from callers into the
 * entity.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Platform
{
    public partial class CPLLCSDKPairedButtonList : CPLLCSDKPlatformExtension
    {
        private SOLNOTECListButtonsDevice _device;
        private CPLLCSDKDeviceButtonList _entity;
        /// <summary>
        /// The last rows passed to setItems, copied into a new list. The arrays in it are shared
        /// with the caller.
        /// </summary>
        private List<string[]> rows;
        /// <summary>
        /// Stays false until a configuration apply finishes with no errors. Until then, setItems
        /// does not rebuild the entity.
        /// </summary>
        private volatile bool started;

        /// <summary>
        /// The short form uses a "Tap" cover, no item, no rows, a number of 10 and the default
        /// entity.
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, bool testing = false) : this(owner, device, "Tap", null, null, 10, testing, null)
        {
        }

        /// <summary>
        /// newEntity makes the entity from the owner, device, item and number; null makes a plain button list.
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, string coverType, string item, IEnumerable<string[]> items, int number, bool testing, Func<ICPLLCOwner, SOLNOTECListButtonsDevice, string, int, CPLLCSDKDeviceButtonList> newEntity) : base(owner, device.ID)
        {
            base.Device = device;
            Device = device;
            Base = this;
            base.Entity = this;
            _module = GetType().Name;
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Other;
            Settings.ui = "List";
            Settings.coverType = coverType;
            Settings.isDevice = true;
            Settings.hasActions = true;
            Settings.hasEvents = true;
            // When newEntity is supplied it receives the same owner, device, item and number that
            // the default constructor would have received.
            Entity = newEntity == null ? new CPLLCSDKDeviceButtonList(Base, Device, item, number) : newEntity(Base, Device, item, number);
            disposeWrapper = Entity.Dispose;
            Entity.establishAttributes(ApplyConfigurationItems);
            Entity.establishProperties();
            // Null items leave the list empty, because setItems returns at once on null.
            setItems(items);
        }

        private SOLNOTECListButtonsDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        private CPLLCSDKDeviceButtonList Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        private List<string[]> Rows
        {
            get { return rows; }
            set { rows = value; }
        }

        public override string ToString()
        {
            return $"(CPLLCSDKButtonList){Device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"CPLLCSDKPairedButtonList.updateDevice({Device.Name}, ...)");
            Device = (SOLNOTECListButtonsDevice)device;
        }

        public override void Link()
        {
            onConsole?.Invoke($"{GetType().Name}.Link({Device.Name}, {isTesting})");
            _name = Device.Name;
            Entity.onConsole = toConsole;
            Entity.onException = onException;
            // Press events raised by the entity are routed to doButtonPressed.
            Entity.onButtonPressed = doButtonPressed;
            Entity.Link();
        }

        private void doButtonPressed(int index)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).doButtonPressed({index})");
            // The device receives the pressed index together with the values the entity holds for
            // that row.
            Device.setPress(index, Entity.getValues(index));
        }

        public void press(int index)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).press({index})");
            Entity.press(index);
        }

        public void setItems(IEnumerable<string[]> items)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).setItems({started})");
            try
            {
                // Null leaves both the stored rows and the entity unchanged.
                if (items == null) return;
                Rows = items.ToList();
                Entity.setItems(Rows);
                // Before the first successful apply the rows are only stored.
                // ApplyConfigurationItems later builds the entity with them already in place.
                if (!started) return;
                Entity.RetrieveAttributes();
                Entity.establishActions();
                Entity.establishEvents();
                Entity.updateUI();
                base.RaiseDefinitionChangedEvent();
            }
            catch (Exception e)
            {
                // Errors are reported with the device name and not rethrown.
                onException($"CPLLCSDKPairedButtonList({Device.Name}).setList()", e);
            }
        }

        public void pressedAtDevice(int index)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).pressedAtDevice({index})");
            Entity.pressedAtDevice(index);
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{GetType().Name}({Device.Name}).ApplyConfigurationItems({action}, {stepId})");
            if (stepId == "Control") return null; // allow Control Programs to send Configuration Items. ignore.
            base.ApplyConfigurationItems(action, stepId, values);
            // With no field errors the entity is built in order. started is set before the
            // definition change, so any later setItems rebuilds at once.
            if (eDict.Count == 0)
            {
                Entity.RetrieveAttributes();
                Entity.establishActions();
                Entity.establishEvents();
                Entity.handleInitialization();
                started = true;
                base.RaiseDefinitionChangedEvent();
                onEnd();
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
    }
}
