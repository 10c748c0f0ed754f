using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.SupportFramework.ServiceManager.Utilities;
using Xunit;

namespace HPSACommand.Tests
{
    /// <summary>
    /// The printer telemetry report and the parts it rests on.
    /// </summary>
    public class ReportTests
    {
        [Fact]
        public void SendReportStopsAtSignatureCheckWhenOptedIn()
        {
            string[] args = { "/PsDrLauncher", "/PSDrMonitorService", "/sendreport" };
            using (WorkDir dir = new WorkDir())
            {
                // The report tool is present but unsigned. With opt-in set, the command logs the
                // signature failure and still exits 0.
                dir.Script(Path.Combine(PathUtil.ResourcesPath, "HPSFReport.exe"), "exit 0");
                using (new RegistryValue(RegistryValue.HpsfKey, "CIPOptin", "1"))
                {
                    Assert.Equal(0, WorkDir.RunLogged(args, out string log));
                    Assert.Contains("Failed to validate HPSFReport.exe signature!", log);
                }
                // Without CIPOptin no report is attempted at all.
                Assert.Equal(0, WorkDir.RunLogged(args, out string notOptedIn));
                Assert.DoesNotContain("SendPSDrMonitorServiceReport", notOptedIn);
                // Without the launcher switch, /PSDrMonitorService alone returns 13.
                Assert.Equal(13, CommandEntry.Run(new[] { "/PSDrMonitorService" }));
            }
        }

        [Fact]
        public async Task ProductLineFromServiceReachesRowWithPound()
        {
            // Binding port 0 lets the system pick a free port. The probe is stopped so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string method = null, path = null, contentType = null, body = null;
            // Serves exactly one request, records what arrived, and answers with a single device.
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                method = context.Request.HttpMethod;
                path = context.Request.Url.AbsolutePath;
                contentType = context.Request.ContentType;
                body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes("{\"DeviceList\":[{\"ProductNumber\":\"ABC12\",\"ProductLineCode\":\"PL7\"}]}");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            try
            {
                // Points the service URL at the local listener for the length of the call.
                using (new RegistryValue(RegistryValue.HpsfKey, "AWSServiceUrl", "http://127.0.0.1:" + port + "/"))
                {
                    // The rows of a report, as GetPSDrTelemetryDataList makes them.
                    Type rowType = typeof(PSDrMonitorServiceCommand).GetNestedType("TelemetryData", BindingFlags.NonPublic);
                    IList rows = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(rowType));
                    object row = Activator.CreateInstance(rowType);
                    // The row's number carries a '#' suffix. Only the part before '#' may reach
                    // the service.
                    rowType.GetProperty("ProductNumber").SetValue(row, "ABC12#XYZ");
                    rows.Add(row);
                    typeof(PSDrMonitorServiceCommand).GetMethod("SetPLToTelemetryData", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(new PSDrMonitorServiceCommand(), new object[] { rows });

                    // Waits at most 5 s for the request, so a request that never comes fails the
                    // test instead of hanging it.
                    Assert.Same(serve, await Task.WhenAny(serve, Task.Delay(5000)));
                    Assert.Equal("POST", method);
                    Assert.Equal("/GetDeviceListInformation", path);
                    Assert.StartsWith("application/json", contentType);
                    Assert.Contains("\"ProductNumber\":\"ABC12\"", body);
                    // Only the product number is sent. Country and serial stay out of the body.
                    Assert.DoesNotContain("CountryCode", body);
                    Assert.DoesNotContain("SerialNumber", body);
                    // The reply's ProductLineCode lands in the row whose number still has its
                    // suffix.
                    Assert.Equal("PL7", rowType.GetProperty("ProductLine").GetValue(row));
                }
            }
            finally
            {
                // Closing frees the port even when no request came.
                listener.Close();
            }
        }

        [Fact]
        public void ServerCertificateRules()
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            X509Certificate support = new X509Certificate2(Path.Combine(data, "support.pem"));
            X509Certificate other = new X509Certificate2(Path.Combine(data, "other.pem"));
            ServerCertificateValidationScope scope = new ServerCertificateValidationScope();

            // A name mismatch yields ErrorType 2, and so does a name mismatch combined with chain
            // errors.
            Assert.False(scope.ValidateSSLCertificate(null, support, null, SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.Equal(2, scope.ErrorType);
            Assert.False(scope.ValidateSSLCertificate(null, support, null, SslPolicyErrors.RemoteCertificateChainErrors | SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.Equal(2, scope.ErrorType);
            Assert.True(scope.ValidateSSLCertificate(null, support, null, SslPolicyErrors.None));
            Assert.Equal(0, scope.ErrorType);
            // A different certificate is refused with 3 even without policy errors, so acceptance
            // depends on the certificate itself.
            Assert.False(scope.ValidateSSLCertificate(null, other, null, SslPolicyErrors.None));
            Assert.Equal(3, scope.ErrorType);
        }

        [Fact]
        public void MappedLanguageCodeFromRegistryOrThread()
        {
            // The key path includes whatever segment Set64BitPath returns.
            string key = @"Software\" + CommonUtil.Set64BitPath() + @"IXVEVO\HPActiveSupport\HPHC";
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The French UI culture is the fallback for a Lang value that does not map.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                using (new RegistryValue(key, "Lang", "zh-TW"))
                {
                    // A recognised Lang value is mapped, here zh-TW to zh-hant.
                    Assert.Equal("zh-hant", CommonUtil.MappedLanguageCode);
                }
                using (new RegistryValue(key, "Lang", "chinese"))
                {
                    // An unrecognised value falls back to the thread's UI language, reduced to
                    // "fr".
                    Assert.Equal("fr", CommonUtil.MappedLanguageCode);
                }
            }
            finally
            {
                // Restores the culture so later tests on this thread see the original.
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
