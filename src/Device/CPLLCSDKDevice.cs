/*
 * Base of the typed entities, holding an owner and a device. establishAttributes adds the items
 * the owner's settings ask for, fills in their defaults and makes the owner's configuration
 * controller call the handler it is given. After a clean apply, the paired wrapper calls
 * RetrieveAttributes, establishActions, establishEvents and handleInitialization in that order.
 * The events flag decides whether raise sends anything, while updateUI always sends
 * PropertiesChanged. Subclasses override actions and update to add their own actions and to write
 * device state into the owner's Properties.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device;

namespace SOLNOTEC.SDK.Device
{
    // Base of the typed entities: the items the owner's settings ask for, the device's state in the owner's Properties, its actions and its events.
    public class CPLLCSDKDevice
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        protected readonly ICPLLCOwner owner;
        protected readonly SOLNOTECBaseDevice device;
        /// <summary>
        /// linked is checked only by alert, and events only by raise.
        /// </summary>
        protected bool linked, events;

        public CPLLCSDKDevice(ICPLLCOwner owner, SOLNOTECBaseDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        public void establishAttributes(ApplyConfigurationItemsHandler apply)
        {
            var settings = owner.Settings;
            var nd = owner.nd;
            // Each setting adds its item only when that setting prompts for it. The defaults come
            // from the settings, or from the device for polling.
            if (settings.promptScreen)
            {
                yesNo("Home", settings.defHome);
                yesNo("Room", settings.defRoom);
            }
            if (settings.promptClick) yesNo("Click", settings.defClick);
            if (settings.promptFeedback) yesNo("Feedback", settings.defFeedback);
            if (settings.promptTileOnly) yesNo("TileOnly", settings.defTileOnly);
            if (settings.promptAuto) nd.addString("Auto", "Auto", "Auto", settings.defAuto, false, false);
            if (settings.promptPolling) nd.addNumber("Polling", "Polling", "Polling seconds", device.pollingSeconds, device.pollingMin, device.pollingMax, false, false);
            if (settings.promptPin) nd.addString("PIN", "PIN", "PIN", string.Empty, false, false);
            if (settings.promptFields) nd.addString("Fields", "Fields", "Fields", string.Empty, false, false);
            if (settings.promptIcons) nd.addString("Icon", "Icon", "Icon", settings.icon, false, false);
            // Every item in the list, including those added earlier by the owner, takes its
            // default as its value. This lets RetrieveAttributes and the readers see values before
            // any host apply.
            CPLLCIO.fillIn(nd.Args.Definition.Items);
            // The host's configuration calls on this controller go to the apply handler, working
            // on the same nd.Args list.
            owner.ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, apply, null, null);
        }

        private void yesNo(string id, bool value)
        {
            owner.nd.addList(id, id, id, value ? "Yes" : "No", new[] { "No", "Yes" }, false);
        }

        public void establishProperties()
        {
            update();
        }

        public void RetrieveAttributes()
        {
            // Copies every item's value into Properties under its Id, whatever its step.
            foreach (var item in owner.nd.Args.Definition.Items) owner.Properties[item.Id] = item.Value;
        }

        public void establishActions()
        {
            // Clearing first removes actions that no longer apply. For example, Level disappears
            // once a light is no longer dimmable.
            owner.Actions.Clear();
            if (owner.Settings.hasActions) actions();
        }

        protected virtual void actions() { }

        // Adds an action for the host; an error in it goes to onException.
        protected void action(string name, Action<object> act)
        {
            // An action of the same name replaces the earlier one. The exception is logged through
            // onException, so it does not reach the host.
            owner.Actions[name] = value =>
            {
                onConsole?.Invoke($"{device.Name}.{name}({value})");
                try
                {
                    act(value);
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{device.Name}.{name}", e);
                }
            };
        }

        public void establishEvents()
        {
            // Until this runs, events is false, so raise sends nothing and returns false.
            events = owner.Settings.hasEvents;
        }

        // Raises the event to the host once events are established.
        protected bool raise(string name, object value)
        {
            if (events) owner.raiseEvent(name, value);
            return events;
        }

        public void handleInitialization()
        {
            device.isInitialized = true;
        }

        public virtual void update() { }

        public void updateUI()
        {
            update();
            // This goes straight to owner.raiseEvent rather than through raise, so it is sent even
            // before establishEvents.
            owner.raiseEvent("PropertiesChanged", owner.Properties);
        }

        public void updateUIInitialize()
        {
            updateUI();
        }

        public void Link()
        {
            linked = true;
        }

        public void Dispose()
        {
            linked = false;
        }
    }

    public class CPLLCSDKDeviceButton : CPLLCSDKDevice
    {
        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device) : base(owner, device) { }

        protected override void actions()
        {
            // The value the host passes to Press is ignored.
            action("Press", value => triggerEvent());
        }

        public void triggerEvent()
        {
            raise("Pressed", null);
        }
    }

    public class CPLLCSDKDeviceRelay : CPLLCSDKDevice
    {
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device) : base(owner, device) { }

        public override void update()
        {
            // The typed constructor only accepts a relay, so this cast holds.
            owner.Properties["isOn"] = ((SOLNOTECRelayDevice)device).isOn;
        }
    }

    public class CPLLCSDKDeviceAppliance : CPLLCSDKDevice
    {
        public CPLLCSDKDeviceAppliance(ICPLLCOwner owner, SOLNOTECApplianceDevice device) : base(owner, device) { }

        public override void update()
        {
            var appliance = (SOLNOTECApplianceDevice)device;
            owner.Properties["isOn"] = appliance.isOn;
            owner.Properties["status"] = appliance.status;
        }

        // False when not linked or the name is empty.
        public bool alert(string name)
        {
            // Because && short-circuits, raise runs only when the entity is linked and the name is
            // non-empty. The result is then whether events are on.
            return linked && !string.IsNullOrEmpty(name) && raise("Alert", name);
        }
    }

    public class CPLLCSDKDeviceLight : CPLLCSDKDevice
    {
        public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device) : base(owner, device) { }

        private SOLNOTECLightDevice light => (SOLNOTECLightDevice)device;

        protected override void actions()
        {
            action("On", value => light.setOn());
            action("Off", value => light.setOff());
            // Dimmability is read when the actions are built, so a later change takes effect only
            // after establishActions runs again.
            if (light.isDimmable)
            {
                action("Level", value =>
                {
                    // Null converts to 0, which turns the light off. A value that cannot be
                    // converted throws inside the action wrapper and goes to onException. The
                    // level is not clamped to 0 to 100 here.
                    light.I = Convert.ToInt32(value);
                    light.setI();
                });
            }
        }

        public override void update()
        {
            owner.Properties["isOn"] = light.isOn;
            owner.Properties["level"] = light.I;
        }
    }
}
