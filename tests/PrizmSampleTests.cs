using System;
using ProjectEnterprise;
using Xunit;

namespace Tests
{
    public class PrizmSampleTests
    {
        [Fact]
        public void InlineEnvVariablesReplacesSetNamesWithForwardSlashesAndKeepsUnsetOnes()
        {
            Environment.SetEnvironmentVariable("PrizmSampleTestRoot", "C:\\docs\\files");
            Environment.SetEnvironmentVariable("PrizmSampleTestUnset", null);

            string path = PrizmSample.inlineEnvVariables("%PrizmSampleTestRoot%/a/%PrizmSampleTestUnset%/%PrizmSampleTestRoot%");

            Assert.Equal("C:/docs/files/a/%PrizmSampleTestUnset%/C:/docs/files", path);
        }
    }
}
