/*
 * Holds the state a paired device's wrapper shares with its platform: the item set nd, built from
 * the owner's model and version, the Properties and Actions dictionaries, and the onEvent callback
 * the host listens on. An apply pass goes through ApplyConfigurationItems, which lets nd.apply
 * fill eDict with item errors. handleApplyConfigurationItemsReturn then reads eDict, so it must
 * run after apply in the same pass. Subclasses fill in the empty virtual hooks and may set
 * disposeWrapper, which Dispose runs. Console text is written only while isTesting is set, and
 * exceptions are passed to the owner platform.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    // Base of a paired device's wrapper: its own configuration items (nd), the state the host reads and the actions and events the host uses.
    public class CPLLCSDKPlatformExtension : ICPLLCOwner, IDisposable
    {
        private readonly CPLLCSDKPlatform owner;
        public string ID;
        public SOLNOTECBaseDevice Device;
        public ICPLLCOwner Base;
        public ICPLLCOwner Entity;
        protected Action disposeWrapper;
        protected string _module, _name;
        public bool isTesting;
        public DeviceUxCategory UxCategory;
        public Dictionary<string, string> eDict = new Dictionary<string, string>();
        // The host hears events here: a name and its value.
        public Action<string, object> onEvent;

        public CPLLCSDKSettings Settings { get; } = new CPLLCSDKSettings();
        public CPLLCIO nd { get; }
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public Dictionary<string, Action<object>> Actions { get; } = new Dictionary<string, Action<object>>();

        public CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, string id)
        {
            this.owner = owner;
            ID = id;
            // owner.Model and owner.Version are read here, so a null owner throws before the
            // wrapper exists.
            nd = new CPLLCIO(owner.Model, owner.Version);
        }

        protected Action<string> onConsole => toConsole;

        protected void toConsole(string text)
        {
            // With _module "Light" and _name "Hall", the line reads "Light(Hall): text".
            if (isTesting) Console.WriteLine($"{_module}({_name}): {text}");
        }

        protected void onException(string where, Exception e)
        {
            owner.onException(where, e);
        }

        public void raiseEvent(string name, object value)
        {
            // With no listener set, the event is dropped.
            onEvent?.Invoke(name, value);
        }

        protected void RaiseDefinitionChangedEvent()
        {
            raiseEvent("DefinitionChanged", null);
        }

        protected void onEnd()
        {
            onInitialize();
        }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // Clearing first keeps errors from an earlier pass from being reported again.
            eDict.Clear();
            nd.apply(values, eDict);
            // Always null here: errors reach the host only through
            // handleApplyConfigurationItemsReturn.
            return null;
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            // An empty eDict gives null, which the caller reads as no errors.
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }

        public virtual void updateDevice(SOLNOTECBaseDevice device) { }

        public virtual void Link() { }

        public virtual void Trigger(string user) { }

        public virtual void Update() { }

        public virtual void onInitialize() { }

        public virtual void onUpdate() { }

        public void Dispose()
        {
            // Does nothing when no subclass set disposeWrapper.
            disposeWrapper?.Invoke();
        }
    }
}
