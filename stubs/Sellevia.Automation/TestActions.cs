// Stand-in for the engine's test steps: the parameters a special execution task reads, their values,
// and the engine's side of them (a test action and its parameters, keeping the result set on each).
namespace Sellevia.Automation.AutomationInstructions.Dynamic.Values
{
    public class DynamicValue
    {
        public DynamicValue(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

namespace Sellevia.Automation.AutomationInstructions.TestActions
{
    using System.Collections.Generic;
    using System.Linq;
    using Sellevia.Automation.AutomationInstructions.Dynamic.Values;
    using Sellevia.Automation.Engines;

    public enum ActionMode
    {
        Input,
        Select
    }

    public interface IParameter
    {
        IParameter GetChildParameter(string name, bool optional, ActionMode[] modes);

        IEnumerable<IParameter> GetChildParameters(string name, ActionMode[] modes);

        DynamicValue GetAsInputValue();

        DynamicValue GetAsVerificationValue();
    }

    public interface ISpecialExecutionTaskTestAction
    {
        IParameter GetParameter(string name, bool optional, ActionMode[] modes);

        void SetResultForParameter(IParameter parameter, ActionResult result);
    }

    public class Parameter : IParameter
    {
        public Parameter(string name, string value, ActionMode mode, params Parameter[] children)
        {
            Name = name;
            Value = value;
            Mode = mode;
            Children = children.ToList();
        }

        public string Name { get; }

        public string Value { get; }

        public ActionMode Mode { get; }

        public List<Parameter> Children { get; }

        public ActionResult Result { get; set; }

        // A missing parameter is null, whether optional or not.
        public IParameter GetChildParameter(string name, bool optional, ActionMode[] modes)
        {
            return GetChildParameters(name, modes).FirstOrDefault();
        }

        public IEnumerable<IParameter> GetChildParameters(string name, ActionMode[] modes)
        {
            return Children.Where(child => child.Name == name && modes.Contains(child.Mode));
        }

        public DynamicValue GetAsInputValue()
        {
            return new DynamicValue(Value);
        }

        public DynamicValue GetAsVerificationValue()
        {
            return new DynamicValue(Value);
        }
    }

    public class TestAction : ISpecialExecutionTaskTestAction
    {
        private readonly Parameter step;

        public TestAction(params Parameter[] parameters)
        {
            step = new Parameter(string.Empty, string.Empty, ActionMode.Input, parameters);
        }

        public List<Parameter> Parameters
        {
            get { return step.Children; }
        }

        public IParameter GetParameter(string name, bool optional, ActionMode[] modes)
        {
            return step.GetChildParameter(name, optional, modes);
        }

        public void SetResultForParameter(IParameter parameter, ActionResult result)
        {
            ((Parameter)parameter).Result = result;
        }
    }
}
