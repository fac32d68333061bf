using Xunit;

namespace update.Tests
{
    public class UpdateArgsTests
    {
        [Fact]
        public void NewFormNamesOperationFoldersUserAndParent()
        {
            var args = UpdateArgs.FromArgs(new[] { "-o", "upgrade", "-d", "/tmp/u", "-z", "/opt/z", "-u", "5", "-p", "1234", "-i" });

            Assert.Equal(UpdateOperType.Upgrade, args.Operation);
            Assert.Equal("/tmp/u", args.UnpackedDir);
            Assert.Equal("/opt/z", args.ZvitDir);
            Assert.Equal(5, args.UserId);
            Assert.Equal(1234, args.ParentPid);
            Assert.True(args.AutoInstall);
        }

        [Fact]
        public void OldFormNamesOperationFoldersUserAndParent()
        {
            var args = UpdateArgs.FromOldArgs(new[] { "/UG-5:1234", "/tmp/u", "/opt/z", "AUTO", "True", "task" });

            Assert.Equal(UpdateOperType.Upgrade, args.Operation);
            Assert.Equal("/tmp/u", args.UnpackedDir);
            Assert.Equal("/opt/z", args.ZvitDir);
            Assert.Equal(5, args.UserId);
            Assert.Equal(1234, args.ParentPid);
            Assert.True(args.AutoInstall);
            Assert.True(args.RunZvit);
            Assert.Equal("task", args.MessageText);

            Assert.Equal(UpdateOperType.Install, UpdateArgs.FromOldArgs(new[] { "--install", "a.upd" }).Operation);
            Assert.Equal(UpdateOperType.PackAll, UpdateArgs.FromOldArgs(new[] { "packall" }).Operation);
            Assert.Null(UpdateArgs.FromOldArgs(new[] { "/XX", "a", "b" }));
            // "?" names a package in the zvit folder's Update, and no folder is given.
            Assert.Null(UpdateArgs.FromOldArgs(new[] { "/UC", "?" }));
        }
    }
}
