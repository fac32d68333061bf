using System.IO;
using Xunit;

namespace update.Tests
{
    public class ServiceControlTests
    {
        [Fact]
        public void WithoutServiceNothingIsStoppedAndTheJobGoesOn()
        {
            string zvit = TestEnv.NewInstall("<VERSION>11.01.001</VERSION>");
            TestEnv.WriteScript(Path.Combine(zvit, "scontrol.exe"), "touch \"$(dirname \"$0\")/scontrol.ran\"");
            TestEnv.Args("-o", "LoadWebList", "-z", zvit);

            bool stopped;
            Assert.True(ServiceControl.ShutDownBoundApplications(out stopped));
            Assert.True(stopped);
            Assert.False(File.Exists(Path.Combine(zvit, "scontrol.ran")));
        }

        [Fact]
        public void ServiceIsStoppedThroughSControlAndItsExitCodeDecides()
        {
            string zvit = TestEnv.NewInstall("<VERSION>11.01.001</VERSION><MODE>net</MODE><SERVICENAME>ZSvc</SERVICENAME>");
            // Here scontrol.exe cannot reach a service manager: it reports an error.
            TestEnv.WriteScript(Path.Combine(zvit, "scontrol.exe"), "echo \"$@\" > \"$(dirname \"$0\")/scontrol.args\"; exit 1");
            TestEnv.Args("-o", "LoadWebList", "-z", zvit);

            bool stopped;
            using (var dialogs = new DialogWatcher())
            {
                Assert.False(ServiceControl.ShutDownBoundApplications(out stopped));
                Assert.Single(dialogs.Messages);
            }
            Assert.False(stopped);
            Assert.Equal("stop ZSvc", File.ReadAllText(Path.Combine(zvit, "scontrol.args")).Trim());
        }

        [Fact]
        public void StartBoundApplicationsStartsTheMainProgram()
        {
            string log = Path.Combine(TestEnv.Host, "LOG", "ezvit.log");
            File.Delete(log);
            TestEnv.Args("-o", "Final", "-z", TestEnv.Host);

            ServiceControl.StartBoundApplications();

            TestEnv.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("ezvit started"));
            Assert.Contains("ezvit started", File.ReadAllText(log));
        }
    }
}
