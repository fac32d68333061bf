/*
 * Acts as the main program in the proxy hand-off. It writes a serialized UserProxy into the shared
 * memory named by UpdGlobals.SH_GET_USER_PROXY_CONFIG_INSTANCE. It then checks that
 * MessageToMainProc.LoadUserProxy reads back the same fields.
 */
using System;
using System.IO;
using System.Linq;
using MELVILIA.Common;
using update.MessageToMain;
using Xunit;

namespace update.Tests
{
    public class MessageToMainTests
    {
        [Fact]
        public void ProxyLeftByTheMainProgramComesBackWhole()
        {
            TestEnv.Args("-o", "LoadWebList", "-z", TestEnv.NewDir());
            var sent = new UserProxy { Url = "http://proxy.local:3128", UserName = "user", UserPswd = "pswd", UseProxy = true };
            byte[] payload;
            using (var stream = new MemoryStream())
            {
                sent.ToStream(stream);
                payload = stream.ToArray();
            }

            UserProxy got;
            using (var mem = new SharedMemory(UpdGlobals.SH_GET_USER_PROXY_CONFIG_INSTANCE, 1024))
            {
                // Layout is a four-byte length in machine byte order, then the payload, and all of
                // it must fit in the 1024 bytes.
                mem.Write(BitConverter.GetBytes(payload.Length).Concat(payload).ToArray());
                // Read inside the using so that the shared memory still exists.
                MessageToMainProc.LoadUserProxy(out got);
            }

            Assert.Equal(sent.Url, got.Url);
            Assert.Equal(sent.UserName, got.UserName);
            Assert.Equal(sent.UserPswd, got.UserPswd);
            Assert.True(got.UseProxy);
        }
    }
}
