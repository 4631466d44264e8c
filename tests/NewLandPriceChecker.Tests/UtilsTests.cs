/*
 * Checks that Utils.SaveError writes both the function label and the description text to the error
 * log.
 */
using NewLandPriceChecker.Classes;
using Xunit;

namespace NewLandPriceChecker.Tests
{
    public class UtilsTests
    {
        public UtilsTests()
        {
            Workspace.Enter();
        }

        [Fact]
        public void ErrorIsLoggedWithFunctionAndDescription()
        {
            // The log is cleared first, so the matched text can only come from this call.
            Workspace.ClearErrorLogs();
            Utils.SaveError("LOAD ARTS", "файл занят");
            string text = Workspace.ErrorLogs();
            Assert.Contains("LOAD ARTS", text);
            Assert.Contains("файл занят", text);
        }
    }
}
