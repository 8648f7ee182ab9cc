namespace SOLNOTEC.SDK.Definitions
{
    public enum DeviceUxCategory { Lighting, Sensor, Appliance, Other }

    // How a paired device shows to the host: which items it asks for (prompt*), their defaults (def*) and what it has.
    public class CPLLCSDKSettings
    {
        public string ui, coverType, textClose, defAuto, type, icon;
        public bool promptScreen, promptClick, promptFields, promptPin, promptAuto, promptFeedback, promptTileOnly, promptPolling, promptIcons;
        public bool defClick, defFeedback, defHome, defRoom, defTileOnly;
        public bool hasActions, hasEvents, hasClick, hasTileOnly, hasPin, isTesting, isDevice;
    }
}
