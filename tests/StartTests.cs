/*
 * Checks that Initialize loads the assemblies listed in PropertyProviders.txt, accepts a blank
 * entry, and throws FileNotFoundException for a missing one.
 */
namespace AecPropertyManagement.Tests;

public class StartTests
{
    [Fact]
    public void InitializeLoadsTheListedProviderAssembliesAndFailsOnAMissingOne()
    {
        string settings = Path.Combine(Drawing.AddInFolder, "PropertyProviders.txt");
        try
        {
            // The trailing empty line must cause no exception.
            File.WriteAllLines(settings, new[] { "acdbmgd.dll", "" });
            new AecObjCompareTest().Initialize();

            File.WriteAllLines(settings, new[] { "acdbmgd.dll", "Missing.Provider.dll" });
            Assert.Throws<FileNotFoundException>(() => new AecObjCompareTest().Initialize());
        }
        finally
        {
            // This runs even when an assertion fails, so the written list is always removed.
            File.Delete(settings);
        }
    }
}
