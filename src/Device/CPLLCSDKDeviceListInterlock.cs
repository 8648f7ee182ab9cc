/*
 * Makes a button-list device build an interlock list, exposes that list's current value and passes
 * mode changes to it, logging a console message first.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device {
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList {

        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number) { }

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number) {
            onConsole?.Invoke(string.Format(ap.lp(377159763), bgu().Name, item, number));
            return new CPLLCSDKExtensionUIListInterlock(exh(), exi().coverType, 100, item, number);
        }

        /// <summary>
        /// Yields an empty string when the list is not an interlock list or its value is null.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

        /// <summary>
        /// The message is logged even when the list is not an interlock list and the mode is
        /// dropped.
        /// </summary>
        public void setMode(string mode) {
            onConsole?.Invoke(ap.lp(377159688) + bgu().Name + ap.lp(377202127) + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
