// Stand-in for the Crestron Home driver SDK, which no registry serves: only the members this driver uses.
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.EntityModel
{
    public class DriverControllerCreationArgs { }
}

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverImplementationResources { }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public struct DriverEntityValue
    {
        public object Value;
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    // Error text by configuration item id.
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors) { }
    }

    public class ConfigurationItem
    {
        public string Id, StepId, Label, Description;
        public object Value, DefaultValue;
        public long? Minimum, Maximum;
        public string[] Choices;
        public bool Required, ReadOnly;
    }

    public class DataDrivenConfigurationArgs
    {
        public ConfigurationDefinition Definition = new ConfigurationDefinition();
    }

    public class ConfigurationDefinition
    {
        public List<ConfigurationItem> Items = new List<ConfigurationItem>();
    }

    public delegate ConfigurationItemErrors ApplyConfigurationItemsHandler(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

    // The host calls Apply to configure a driver or a paired device.
    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Apply, Connect, Poll }

        public DataDrivenConfigurationArgs Args;

        public abstract ConfigurationItemErrors Apply(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        private readonly ApplyConfigurationItemsHandler apply;

        public DelegateDataDrivenConfigurationController(DataDrivenConfigurationArgs args, ApplyConfigurationItemsHandler apply, object validate, object context)
        {
            Args = args;
            this.apply = apply;
        }

        public override ConfigurationItemErrors Apply(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) => apply(action, stepId, values);
    }
}
