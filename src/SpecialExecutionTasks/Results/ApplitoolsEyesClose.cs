/*
 * Implements the "EyesClose" task, which finds a browser document by its Caption parameter and
 * optional Window Index, then closes the Applitools eyes session on it. The comparison outcome
 * becomes the action result. The FailOnError setting decides whether unresolved comparisons still
 * pass or fail.
 */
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
            var captionParameter = testAction.GetParameter("Caption", false, new[] { ActionMode.Select });
            var windowIndexParameter = captionParameter.GetChildParameter("Window Index", true, new[] { ActionMode.Select });
            var throwException = MainConfiguration.Instance.GetBool("FailOnError");
            bool validationFailed = false;

            // Used when no Window Index child parameter is given.
            int windowIndex = 1;

            if (windowIndexParameter != null)
            {
                // Non-numeric input such as "abc" marks the parameter as failed and causes the
                // early return below, before any document lookup.
                if (!int.TryParse(windowIndexParameter.GetAsInputValue().Value, out windowIndex))
                {
                    testAction.SetResultForParameter(windowIndexParameter, new UnknownFailedActionResult("Window Index is not a valid integer", "Window Index is not a valid integer", windowIndexParameter.GetAsInputValue().Value));
                    validationFailed = true;
                }
            }

            if (validationFailed)
            {
                return new UnknownFailedActionResult("Validation of input failed");
            }

            var applitools = ApplitoolsEyesResource.Instance;
            // This lookup runs outside the try block, so its exceptions are not turned into a
            // failed result here.
            var document = ToscaHelpers.GetBrowserDocument(testAction, captionParameter, windowIndex);


            try
            {

                // Reported unchanged if CloseEyes does not assign the ref argument.
                string output = "No result";
                var allPassed = applitools.CloseEyes(document, ref output);

                if (allPassed)
                {
                    return new PassedActionResult("All Tests Passed", output);
                }
                else if (throwException == false)
                {
                    // With FailOnError false, unresolved comparisons still pass, and the summary
                    // text goes into the result.
                    return new PassedActionResult("Some Tests are Unresolved", output);
                }
                else
                {
                    // The catch below converts this into an UnknownFailedActionResult that carries
                    // the output text, so it does not propagate.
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
