// Stand-in for the engine's test configuration.
namespace Sellevia.Automation.AutomationInstructions.Configuration
{
    using System.Collections.Generic;

    public sealed class MainConfiguration
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static MainConfiguration Instance { get; } = new MainConfiguration();

        // The engine's side: sets a configuration value, or removes it when the value is null.
        public void Set(string key, string value)
        {
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
        }

        public bool TryGet(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }

        public bool TryGetTimeout(string key, out int value)
        {
            value = 0;
            return TryGet(key, out var text) && int.TryParse(text, out value);
        }

        public bool TryGetBool(string key, out bool value)
        {
            value = false;
            return TryGet(key, out var text) && bool.TryParse(text, out value);
        }

        public bool GetBool(string key)
        {
            return TryGetBool(key, out var value) && value;
        }
    }
}
