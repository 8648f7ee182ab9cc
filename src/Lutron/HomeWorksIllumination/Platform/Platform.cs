/*
 * The driver platform connects to a lighting processor using a configured host, port, username,
 * password and timeout, and turns each light the manager reports into a paired light entity. The
 * constructor builds the configuration steps in establishIO before wiring the manager callbacks in
 * establishManager. When configuration is applied with no field errors, linkSite reads the
 * settings, checks the login only when the credentials have changed, and then links the manager.
 * On failure it flags the host field and retries through linkAgain with finishSite. The inUse lock
 * serializes calls to linkSite, and disposeFlag stops linking and pairing once Dispose has run.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.Lutron;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Lutron.HomeWorksIllumination.Platform
{
    public class Platform : CPLLCSDKPlatform
    {
        /// <summary>
        /// Holds the last credential string that checkLogin accepted. linkSite skips the check
        /// while the combined string still matches, and onInvalidLogin clears it so the next link
        /// checks again.
        /// </summary>
        volatile string login;
        /// <summary>
        /// Set by Dispose. linkSite, inside the lock, and onAdd return early once it is true.
        /// </summary>
        volatile bool disposeFlag;
        private readonly object inUse = new object();

        /// <summary>
        /// A static descriptor shared by every instance and passed to the base constructor. Its URL
        /// is also added as a configuration item in establishIO.
        /// </summary>
        private static SOLNOTECBaseDevice _device = new SOLNOTECBaseDevice
        {
            Name = typeof(Platform).FullName,
            URL = "https://wiki.example/Lutron---Homeworks-Illumination",
        };

        private readonly SOLNOTECHomeWorks manager = new SOLNOTECHomeWorks();

        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources)
            : base(args, resources, _device, typeof(Platform).Name, typeof(Platform).Assembly.Location)
        {
            // Setup failures are reported through onException instead of thrown, so the platform
            // object still exists if configuration or manager wiring fails.
            try
            {
                establishIO();
                establishManager();
            }
            catch (Exception e)
            {
                onException(this.GetType().Name + ".Platform", e);
            }
        }

        public override void Dispose()
        {
            onConsole?.Invoke($"HomeWorksIllumination.Dispose()");
            // Raised before base and manager disposal, so a linkSite that takes the lock
            // afterwards returns without touching the manager.
            disposeFlag = true;
            base.Dispose();
            manager.Dispose();
        }

        protected override void handleDebug()
        {
            onConsole?.Invoke($".handleDebug()");
            base.handleDebug();
            // The console and testing state may have changed in base.handleDebug, so the manager
            // is given the current values again.
            manager.setConsole(onConsole);
            manager.setTesting(isTesting());
        }

        private void establishIO()
        {
            onConsole?.Invoke($".establishIO()");

            io = new CPLLCIO(Model, Version);

            if (isTesting()) io.onConsole = toConsole;
            io.onException = onException;
            // The defaults are an empty host, port 23 and empty credentials. linkSite falls back
            // to 23 again when the stored port is zero or negative.
            io.establishIP("", 23, "", "", false);
            io.addStep(CPLLCIO.STEP_DRIVER);
            io.addLM(_device.URL);
            // Read back in linkSite under the same "Timeout" key and passed to manager.Link.
            io.addNumber("Timeout", "Timeout", "Link Timeout", 1, 1, 500, true, false);

            CPLLCIO.fillIn(io.Args.Definition.Items);
            // Applied configuration items are routed to ApplyConfigurationItems, and io is given
            // the same controller so both share it.
            this.ConfigurationController = new DelegateDataDrivenConfigurationController(io.Args, ApplyConfigurationItems, null, null);

            io.ConfigurationController = ConfigurationController;
        }

        private void establishManager()
        {
            onConsole?.Invoke($".establishManager()");
            // Every manager callback is assigned here, before any linkSite can run, so events
            // raised during a link reach this platform.
            manager.onException = onException;
            manager.onError = onError;
            manager.onInvalidIP = onInvalidIP;
            manager.onInvalidLogin = onInvalidLogin;
            manager.onAdd = onAdd;
            manager.onUpdate = onUpdate;
            manager.onEnd = onEnd;
            manager.setConsole(onConsole);
            manager.setTesting(isTesting());
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{this.GetType().Name}.ApplyConfigurationItems({action}, {stepId})");
            try
            {
                if (stepId == "Control") return null; // allow Control Programs to send Configuration Items. ignore.
                base.ApplyConfigurationItems(action, stepId, values);
                // Because && binds tighter than ||, this links on Connect for any step, or on Poll
                // only for the link or driver step, and in both cases only when eDict holds no
                // errors. For example, a Poll on the host step does not link.
                if ((action == DataDrivenConfigurationController.ApplyConfigurationAction.Connect || action == DataDrivenConfigurationController.ApplyConfigurationAction.Poll && (stepId == CPLLCIO.STEP_LINK || stepId == CPLLCIO.STEP_DRIVER)) && eDict.Count == 0)
                {
                    linkSite();
                }
            }
            catch (Exception e)
            {
                onException(this.GetType().Name + ".ApplyConfigurationItems", e);
            }
            return handleApplyConfigurationItemsReturn();
        }

        private void linkSite()
        {
            onConsole?.Invoke($"{this.GetType().Name}.linkSite()");
            try
            {
                // Only one link attempt runs at a time, and the dispose check happens inside the
                // lock.
                lock (inUse)
                {
                    if (disposeFlag) return;
                    // Missing settings become empty strings. The host and username are trimmed,
                    // but the password is kept exactly as entered.
                    string hostname = (io.getString(CPLLCIO.STEP_HOST) ?? string.Empty).Trim();
                    int port = (int)io.getLong(CPLLCIO.STEP_PORT);
                    string username = (io.getString(CPLLCIO.STEP_USERNAME) ?? string.Empty).Trim();
                    string password = io.getString(CPLLCIO.STEP_PASSWORD) ?? string.Empty;
                    int timeout = (int)io.getLong("Timeout");
                    if (port <= 0) port = 23;

                    linkDone();

                    // All four settings are joined, for example "hub:23:admin:pw". Any change to
                    // any of them makes the string differ from login and forces a new checkLogin.
                    string secret = $"{hostname}:{port}:{username}:{password}";
                    // With an empty host the login check is skipped, but Link is still called
                    // below.
                    if (secret != login && hostname.Length > 0)
                    {
                        bool? valid = manager.checkLogin(hostname, port, username, password);
                        onConsole?.Invoke($"{this.GetType().Name}.linkSite() checkLogin({hostname}, {port}, {username}, {valid})");
                        // A null result, meaning undecided, neither fails nor caches the login, so
                        // Link is still attempted.
                        if (valid == false)
                        {
                            invalidUsernamePassword();
                            return;
                        }
                        else if (valid == true)
                        {
                            login = secret;
                        }
                    }
                    bool ok = manager.Link(hostname, port, username, password, timeout, isTesting());
                    onConsole?.Invoke($"{this.GetType().Name}.linkSite() .Link({hostname}, {port}, {timeout}) ({ok})");
                    // The host error is recorded only when no other field error is already
                    // pending.
                    if (!ok && eDict.Count == 0)
                    {
                        noAnswer(CPLLCIO.STEP_HOST, $"Cannot connect to {hostname}:{port}");
                        // finishSite runs on the retry path and calls linkDone only if the manager
                        // reports a connected socket.
                        linkAgain(finishSite);
                    }
                }
            }
            catch (Exception e)
            {
                onException(this.GetType().Name + ".linkSite", e);
            }
        }

        private void finishSite()
        {
            onConsole?.Invoke($"{this.GetType().Name}.finishSite() ({manager.isConnected})");
            if (manager.isConnected)  // verify socket is connected
            {
                linkDone();
            }
        }

        /// <summary>
        /// Called by the manager for each discovered device. Only HomeWorksLight devices are
        /// paired; filtered devices, other types and anything arriving after Dispose are ignored.
        /// </summary>
        private void onAdd(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke("HomeWorksIllumination.onAdd(" + device.ID + ", " + device.Name);
            try
            {
                if (disposeFlag || filterPairedDevice(device)) return;
                var light = device as HomeWorksLight;
                if (light == null)
                {
                    return;
                }
                // onPairing adds the address fields to the pairing form, and onPaired applies them
                // after the paired light's configuration is applied.
                var paired = new CPLLCSDKPairedLight(this, light, isTesting(), onPairing)
                {
                    onApplied = onPaired
                };
                establishPairedDevice(paired, device, paired.UxCategory);
            }
            catch (Exception e)
            {
                onException("HomeWorksIllumination.onAdd", e);
            }
        }

        private void onPairing(CPLLCSDKPairedLight light)
        {
            onConsole?.Invoke("CPLLCSDKPairedLight.onPairing() " + light.Light.ID);
            // Adds a button-address text field and a light-type list filled from
            // HomeWorksLight.types, both read back in onPaired.
            light.nd.addString(ND_ADDRESS_BUTTON, ND_ADDRESS_BUTTON_LABEL, ND_ADDRESS_BUTTON_TEXT, string.Empty, true, false);
            light.nd.addList(ND_ADDRESS_LIGHT, ND_ADDRESS_LIGHT_LABEL, ND_ADDRESS_LIGHT_TEXT, "", HomeWorksLight.types, true);
        }

        private void onPaired(CPLLCSDKPairedLight light)
        {
            onConsole?.Invoke("CPLLCSDKPairedLight.onPaired() " + light.Light.ID);
            try
            {
                var device = light.Light as HomeWorksLight;
                if (device == null) return;
                // A missing button address becomes an empty string, while the light index may be
                // null when passed to setAddress.
                var address = light.nd.getString(ND_ADDRESS_BUTTON) ?? string.Empty;
                var index = light.nd.getString(ND_ADDRESS_LIGHT);
                var message = device.setAddress(address, index);
                onConsole?.Invoke($"CPLLCSDKPairedLight.onPaired({device.ID}, {address}, {index}) - {message})");
                // An empty message means the address was accepted. Otherwise the error goes on the
                // light field when it starts with ND_ADDRESS_LIGHT_ERROR, and on the button field
                // in every other case.
                if (message != string.Empty)
                {
                    light.eDict[message.StartsWith(ND_ADDRESS_LIGHT_ERROR) ? ND_ADDRESS_LIGHT : ND_ADDRESS_BUTTON] = message;
                }
            }
            catch (Exception e)
            {
                onException("CPLLCSDKPairedLight.onPaired", e);
            }
        }

        private void onInvalidIP()
        {
            onConsole?.Invoke("HomeWorksIllumination.onInvalidIP()");
        }

        private void onInvalidLogin()
        {
            onConsole?.Invoke("HomeWorksIllumination.onInvalidLogin()");
            // Clearing the cached login makes the next linkSite call checkLogin again, even if the
            // settings are unchanged.
            login = null;
            linkDone();
        }
    }
}
