using Sellevia.Automation.AutomationInstructions.TestActions;
using Sellevia.Automation.Creation;
using Sellevia.Automation.Applitools.UFG;
using Sellevia.Automation.Applitools.UFG.Resource;
using Sellevia.Automation.Engines;
using Sellevia.Automation.SpecialExecutionTasks.Resource;
using Sellevia.Automation.Engines.SpecialExecutionTasks;
using Sellevia.Automation.Engines.SpecialExecutionTasks.Attributes;
using Sellevia.Automation.Execution;
using Sellevia.Automation.AutomationInstructions.Configuration;

namespace Sellevia.Automation.SpecialExecutionTasks.Results
{
    [SpecialExecutionTaskName("EyesClose")]
    public class ApplitoolsEyesClose : SpecialExecutionTask
    {
        public ApplitoolsEyesClose(Validator validator) : base(validator)
        {
        }


        public override ActionResult Execute(ISpecialExecutionTaskTestAction testAction)
        {
            var parameter = testAction.GetParameter("Caption", false, new[] { ActionMode.Select });
            var activeWindow = parameter.GetChildParameter("Window Index", true, new[] { ActionMode.Select });
            var throwException = MainConfiguration.Instance.GetBool("FailOnError");
            bool validation = false;

            int WindowIndex = 1;

            if (activeWindow != null)
            {
                if (!int.TryParse(activeWindow.GetAsInputValue().Value, out WindowIndex))
                {
                    testAction.SetResultForParameter(activeWindow, new UnknownFailedActionResult("Window Index is not a valid integer", "Window Index is not a valid integer", activeWindow.GetAsInputValue().Value));
                    validation = true;
                }
            }

            if (validation)
            {
                return new UnknownFailedActionResult("Validation of input failed");
            }

            var applitools = ApplitoolsEyesResource.Instance;
            var document = ToscaHelpers.GetBrowserDocument(testAction, parameter, WindowIndex);


            try
            {

                string output = "No result";
                var results = applitools.CloseEyes(document, ref output);

                if (results)
                {
                    return new PassedActionResult("All Tests Passed", output);
                }
                else if (throwException == false)
                {
                    return new PassedActionResult("Some Tests are Unresolved", output);
                }
                else
                {
                    throw new AutomationException(output);
                }

            }
            catch (System.Exception ex)
            {
                return new UnknownFailedActionResult(ex.Message);
            }


        }


    }

}
