using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using lorvaNia;
using Xunit;

namespace lorvaNia.Tests
{
    public class RulesTests
    {
        [Fact]
        public void SecondLaunchArgumentsComeBackFromCopyData()
        {
            const string message = "app-key org-key";
            IntPtr text = Marshal.StringToHGlobalUni(message);
            // COPYDATASTRUCT: dwData, cbData (bytes with the terminator), lpData.
            IntPtr copyData = Marshal.AllocHGlobal(3 * IntPtr.Size);
            try
            {
                Marshal.WriteIntPtr(copyData, 0, IntPtr.Zero);
                // 15 characters × 2 bytes + 2 for the terminator = 32.
                Marshal.WriteInt32(copyData, IntPtr.Size, Encoding.Unicode.GetByteCount(message) + 2);
                Marshal.WriteIntPtr(copyData, 2 * IntPtr.Size, text);

                Assert.Equal(message, UnsafeNative.GetMessage(UnsafeNative.WM_COPYDATA, copyData));
                // A message other than WM_COPYDATA gives null.
                Assert.Null(UnsafeNative.GetMessage(UnsafeNative.WM_COPYDATA + 1, copyData));
            }
            finally
            {
                Marshal.FreeHGlobal(copyData);
                Marshal.FreeHGlobal(text);
            }
        }

        [Fact]
        public async Task HttpContentCarriesTheBearerTokenOnlyWhenGiven()
        {
            // Port 0 makes the OS pick a free port. The probe is stopped so that HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // An HttpListener prefix must end in "/". The requests to url + "org1" fall under it.
            string url = $"http://127.0.0.1:{port}/api/GetApps/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();

            async Task<string> Serve()
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string authorization = context.Request.Headers["Authorization"];
                byte[] body = Encoding.UTF8.GetBytes("[{\"Orgname\":\"Sample\"}]");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
                return authorization;
            }

            // Serve is started before the request so that GetContextAsync is already waiting.
            Task<string> withToken = Serve();
            Assert.Equal("[{\"Orgname\":\"Sample\"}]", await Global.GetHttpContentWithToken(url + "org1", "token-123"));
            Assert.Equal("Bearer token-123", await withToken);

            Task<string> withoutToken = Serve();
            Assert.Equal("[{\"Orgname\":\"Sample\"}]", await Global.GetHttpContentWithToken(url + "org1"));
            // Without a token no Authorization header is sent, so the header reads null.
            Assert.Null(await withoutToken);
        }

        [Fact]
        public void SampleUserKeyIsTheSha256OfItsName()
        {
            // Worked out with sha256sum.
            Assert.Equal("46c3f68d7c2da6db9268509d24b79e21c4ba6b7f1420017b6d031d5b22e6a3d3", HashHelper.SHA256Hash("demouser"));
        }

        [Fact]
        public void OnlyOneWellFormedAddressIsAValidEmail()
        {
            Assert.True(Global.IsValidEmail("first.last@example.com"));
            Assert.False(Global.IsValidEmail(""));
            Assert.False(Global.IsValidEmail("not-an-email"));
            // A second @ makes MailAddress throw FormatException.
            Assert.False(Global.IsValidEmail("a@b@c"));
        }
    }
}
