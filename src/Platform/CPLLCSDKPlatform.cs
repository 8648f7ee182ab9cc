/*
 * Base of a platform driver. ApplyConfigurationItems clears eDict, has io keep and check the
 * host's values, and reads the Debug choice. handleApplyConfigurationItemsReturn then turns eDict
 * into the result the host sees. Paired wrappers are kept by device ID in Devices, and onUpdate
 * uses that map to refresh a reported device. linkAgain schedules a single delayed re-poll of the
 * link step, and linkDone or Dispose cancels it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    // Base of a platform driver: its configuration, its errors, the link retry and the paired devices it offers.
    public class CPLLCSDKPlatform : IDisposable
    {
        public const string ND_ADDRESS_BUTTON = "Address";
        public const string ND_ADDRESS_BUTTON_LABEL = "Address";
        public const string ND_ADDRESS_BUTTON_TEXT = "Address of the load, such as [01:04:10:01:02]";
        public const string ND_ADDRESS_LIGHT = "LoadType";
        public const string ND_ADDRESS_LIGHT_LABEL = "Load Type";
        public const string ND_ADDRESS_LIGHT_TEXT = "How the load is driven";
        public const string ND_ADDRESS_LIGHT_ERROR = "Load Type must be one of: ";

        public DataDrivenConfigurationController ConfigurationController;
        public CPLLCIO io;
        /// <summary>
        /// Errors are cleared at the start of every apply and can be added to afterward by the link
        /// helpers before the return is built.
        /// </summary>
        public Dictionary<string, string> eDict = new Dictionary<string, string>();
        // The paired wrappers by device ID, which the host lists.
        public Dictionary<string, CPLLCSDKPlatformExtension> Devices = new Dictionary<string, CPLLCSDKPlatformExtension>();
        public string Model, Version;
        protected Action<string> onConsole;
        private bool testing;
        private Timer retry;

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, string name, string location)
        {
            Model = name;
            // The version is read from the assembly file at location; a file that is not an
            // assembly throws.
            Version = AssemblyName.GetAssemblyName(location).Version.ToString();
        }

        public bool isTesting() => testing;

        public void toConsole(string text)
        {
            Console.WriteLine($"{Model}: {text}");
        }

        // The console follows the Debug item.
        protected virtual void handleDebug()
        {
            // Runs after testing is updated, so choosing Debug "Yes" sends onConsole output to
            // toConsole.
            onConsole = testing ? toConsole : null;
        }

        public void onException(string where, Exception e)
        {
            Console.WriteLine($"{Model}: {where}: {e.Message}");
        }

        protected void onError(string text)
        {
            Console.WriteLine($"{Model}: {text}");
        }

        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            // Devices with no paired wrapper are ignored.
            if (!Devices.TryGetValue(device.ID, out var paired)) return;
            paired.Update();
            paired.onUpdate();
        }

        protected void onEnd()
        {
            onConsole?.Invoke($"{Model}.onEnd({Devices.Count})");
        }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            eDict.Clear();
            // io is never assigned in this class and must be set before the first apply.
            io.apply(values, eDict);
            // Without the Driver step there is no Debug item, getString returns null and testing
            // is false.
            testing = io.getString(CPLLCIO.DEBUG) == "Yes";
            handleDebug();
            // Always returns null; the errors remain in eDict for
            // handleApplyConfigurationItemsReturn.
            return null;
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }

        protected void linkDone()
        {
            retry?.Dispose();
            retry = null;
        }

        protected void invalidUsernamePassword()
        {
            eDict[CPLLCIO.STEP_USERNAME] = "Invalid username or password";
            eDict[CPLLCIO.STEP_PASSWORD] = "Invalid username or password";
        }

        protected void noAnswer(string id, string text)
        {
            eDict[id] = text;
        }

        // After 30 seconds, polls the link step again, then runs then.
        protected void linkAgain(Action then)
        {
            // Cancels any pending retry, so at most one timer is waiting.
            linkDone();
            // Fires once after 30000 ms on a thread-pool thread (period Infinite). With null
            // values, apply keeps the current items and only checks them again.
            retry = new Timer(_ =>
            {
                ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Poll, CPLLCIO.STEP_LINK, null);
                then();
            }, null, 30000, Timeout.Infinite);
        }

        // True when the device is paired already; its wrapper then takes the device.
        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            if (!Devices.TryGetValue(device.ID, out var paired)) return false;
            // The existing wrapper takes the fresh device object.
            paired.updateDevice(device);
            return true;
        }

        protected void establishPairedDevice(CPLLCSDKPlatformExtension paired, SOLNOTECBaseDevice device, DeviceUxCategory category)
        {
            // A wrapper already stored under the same ID is replaced.
            Devices[device.ID] = paired;
            paired.Link();
        }

        public virtual void Dispose()
        {
            linkDone();
            // Each paired wrapper is disposed after the retry timer is cancelled.
            foreach (var paired in Devices.Values) paired.Dispose();
        }
    }
}
