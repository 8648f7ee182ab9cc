/*
 * Presents a list of buttons whose rows are kept by CPLLCSDKExtensionUIButtonList. setItems keeps
 * at most the row limit and publishes the row names to the owner's Properties. A host Press goes
 * through press to onButtonPressed for the device, and a press reported by the device goes through
 * pressedAtDevice as a Pressed event. Both paths ignore an index that has no row.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    // A list of buttons: each row is a name and the values that its press sends to the device.
    public class CPLLCSDKDeviceButtonList : CPLLCSDKDevice
    {
        protected CPLLCSDKExtensionUIButtonList _list;
        // A press by the host, for the device.
        public Action<int> onButtonPressed;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device)
        {
            // newList is virtual and called from the constructor, so an override runs before the
            // subclass's own constructor body has run.
            _list = newList(item, number);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(exh(), exi().coverType, 100, item, number);
        }

        protected SOLNOTECListButtonsDevice bgu() => (SOLNOTECListButtonsDevice)device;

        protected ICPLLCOwner exh() => owner;

        protected CPLLCSDKSettings exi() => owner.Settings;

        protected override void actions()
        {
            // The host's value is converted with Convert.ToInt32. An index that has no row is then
            // ignored by press.
            action("Press", value => press(Convert.ToInt32(value)));
        }

        public void setItems(List<string[]> items)
        {
            _list.setItems(items);
        }

        public string[] getValues(int index)
        {
            // The index is not checked here, so callers must pass one below the row count.
            return _list.getValues(index);
        }

        public void press(int index)
        {
            if (_list.press(index)) onButtonPressed?.Invoke(index);
        }

        public void pressedAtDevice(int index)
        {
            // This is the device-side path: the press becomes a Pressed event carrying the index,
            // not a call to onButtonPressed.
            if (_list.press(index)) raise("Pressed", index);
        }
    }
}
