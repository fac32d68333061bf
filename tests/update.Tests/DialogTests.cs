/*
 * Checks two dialog helpers without showing their forms. FormSelZvit.ReadInstalls should list
 * installs registered under software\RenroDor, choosable when inside the version window and not
 * when above it. FormWaitClose1C.Shutdown1C should succeed at once for a 1C install whose
 * component file is not in use.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace update.Tests
{
    public class DialogTests
    {
        [Fact]
        public void InstallChoiceOffersOnlyRegisteredInstallsInsideTheVersionWindow()
        {
            string inside = TestEnv.NewInstall("<VERSION>11.01.002</VERSION>");
            string above = TestEnv.NewInstall("<VERSION>11.01.005</VERSION>");
            string unregistered = TestEnv.NewInstall("<VERSION>11.01.002</VERSION>");
            // Random key names keep repeated or parallel runs from colliding with each other or
            // with existing keys.
            string[] keys = { "BUSINESSDOC_T" + Guid.NewGuid().ToString("N"), "BUSINESSDOC_T" + Guid.NewGuid().ToString("N") };
            using (RegistryKey root = Registry.LocalMachine.CreateSubKey(@"software\RenroDor"))
            {
                root.CreateSubKey(keys[0]).SetValue("PATH", inside);
                root.CreateSubKey(keys[1]).SetValue("PATH", above);
                try
                {
                    var installs = FormSelZvit.ReadInstalls(new Version(11, 1, 1), new Version(11, 1, 3));

                    Assert.True(installs.Single(i => i.Path == inside).Choosable);
                    Assert.False(installs.Single(i => i.Path == above).Choosable);
                    // An install folder with no registry key is not listed at all.
                    Assert.DoesNotContain(installs, i => i.Path == unregistered);
                }
                finally
                {
                    // Deleting in finally removes the keys even when an assertion fails.
                    foreach (string key in keys)
                        root.DeleteSubKeyTree(key);
                }
            }
        }

        [Fact]
        public void OneCWaitReturnsAtOnceWhenNothingUsesTheComponent()
        {
            string zvit = TestEnv.NewInstall("<VERSION>11.01.001</VERSION><INTEROPMODE>1C</INTEROPMODE>");
            File.WriteAllText(Path.Combine(zvit, Utils.Common1CDll), "component");

            Assert.True(FormWaitClose1C.Shutdown1C(zvit, true));
        }
    }
}
