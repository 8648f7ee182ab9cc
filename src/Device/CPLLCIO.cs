/*
 * Collects configuration items step by step, keeps the values the host applies, and checks them.
 * addStep sets the current step, and every add call after it stamps that step on its item, so
 * addStep has to come before the items of its step. All items go into one list,
 * Args.Definition.Items. apply writes host values into that list and validates them, and getString
 * and getLong read values back by Id.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.Device
{
    // Builds configuration items in steps, keeps their values and checks them.
    public class CPLLCIO
    {
        public const string STEP_DRIVER = "Driver";
        public const string STEP_LINK = "Link";
        public const string STEP_HOST = "Host";
        public const string STEP_PORT = "Port";
        public const string STEP_USERNAME = "Username";
        public const string STEP_PASSWORD = "Password";
        public const string DEBUG = "Debug";

        /// <summary>
        /// This is the single item list. Find returns the first item with a given Id, so the
        /// readers never see a later item that has the same Id.
        /// </summary>
        public DataDrivenConfigurationArgs Args = new DataDrivenConfigurationArgs();
        public DataDrivenConfigurationController ConfigurationController;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        private readonly string model, version;
        /// <summary>
        /// Starts out null, so any item added before the first addStep has no StepId.
        /// </summary>
        private string step;

        public CPLLCIO(string model, string version)
        {
            this.model = model;
            this.version = version;
        }

        // The Link step. A true login makes username and password required.
        public void establishIP(string host, int port, string username, string password, bool login)
        {
            // When login is false, the username and password items are still added, but as
            // optional.
            addStep(STEP_LINK);
            addString(STEP_HOST, "Host", "Host name or IP address", host, true, false);
            // A port outside 1 to 65535 gets a range error from apply. For example, 70000 gives
            // "Port must be from 1 to 65535".
            addNumber(STEP_PORT, "Port", "Port", port, 1, 65535, true, false);
            addString(STEP_USERNAME, "Username", "Username", username, login, false);
            addString(STEP_PASSWORD, "Password", "Password", password, login, false);
        }

        public void addStep(string id)
        {
            step = id;
            // Only the Driver step adds the Debug choice, which defaults to "No" and uses the
            // model and version as its description.
            if (id == STEP_DRIVER) addList(DEBUG, "Debug", $"{model} {version}", "No", new[] { "No", "Yes" }, false);
        }

        public void addLM(string url)
        {
            // Because the item is read-only, apply never overwrites its value.
            add(new ConfigurationItem { Id = "LearnMore", Label = "Learn More", Description = url, DefaultValue = url, ReadOnly = true });
        }

        public void addNumber(string id, string label, string description, long value, long minimum, long maximum, bool required, bool readOnly)
        {
            add(new ConfigurationItem { Id = id, Label = label, Description = description, DefaultValue = value, Minimum = minimum, Maximum = maximum, Required = required, ReadOnly = readOnly });
        }

        public void addString(string id, string label, string description, string value, bool required, bool readOnly)
        {
            add(new ConfigurationItem { Id = id, Label = label, Description = description, DefaultValue = value, Required = required, ReadOnly = readOnly });
        }

        public void addList(string id, string label, string description, string value, string[] choices, bool required)
        {
            add(new ConfigurationItem { Id = id, Label = label, Description = description, DefaultValue = value, Choices = choices, Required = required });
        }

        private void add(ConfigurationItem item)
        {
            item.StepId = step;
            Args.Definition.Items.Add(item);
        }

        // An item with no value takes its default.
        public static void fillIn(List<ConfigurationItem> items)
        {
            // Only null values are filled. An empty string stays empty and still fails a Required
            // check.
            foreach (var item in items) item.Value ??= item.DefaultValue;
        }

        public string getString(string id)
        {
            // Returns null when no item has that Id or its value is null.
            return Args.Definition.Items.Find(i => i.Id == id)?.Value?.ToString();
        }

        // 0 when the value is not a number.
        public long getLong(string id)
        {
            try
            {
                // Convert.ToInt64 of null gives 0. A string that is not a number, such as "abc",
                // throws FormatException, which lands in the catch below.
                return Convert.ToInt64(Args.Definition.Items.Find(i => i.Id == id)?.Value);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCIO.getLong", e);
                return 0;
            }
        }

        // Keeps the values of known writable items, then puts an error on each required empty item and each number outside its range.
        public void apply(IDictionary<string, DriverEntityValue?> values, Dictionary<string, string> errors)
        {
            onConsole?.Invoke($"CPLLCIO.apply({values?.Count})");
            foreach (var item in Args.Definition.Items)
            {
                // Read-only items and Ids missing from values keep their current value. A key that
                // is present with a null entry clears the value.
                if (!item.ReadOnly && values != null && values.TryGetValue(item.Id, out var value)) item.Value = value?.Value;
                // The range check is skipped when the required check has already failed. A
                // non-number reads as 0 through getLong, so a Port of "abc" fails the range check
                // and also reports to onException.
                if (item.Required && string.IsNullOrEmpty(item.Value?.ToString()))
                {
                    // Errors are keyed by item Id, so a later error for the same Id replaces the
                    // earlier one.
                    errors[item.Id] = $"{item.Label} is required";
                }
                else if (item.Minimum != null && (getLong(item.Id) < item.Minimum || getLong(item.Id) > item.Maximum))
                {
                    errors[item.Id] = $"{item.Label} must be from {item.Minimum} to {item.Maximum}";
                }
            }
        }
    }
}
