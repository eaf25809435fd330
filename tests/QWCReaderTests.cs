/*
 * Exercises QWCReader end to end: parsing a file or an XML string into settings with defaults,
 * refusing malformed descriptions with fixed messages, and Validate's checks on scheme, host,
 * private addresses, reserved names and the server certificate. Descriptions are built as strings,
 * most through Service, and the shared log file is read back to check what was logged. One test
 * runs a local TLS server on a free port so a real certificate check takes place.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using QBWebConnector;
using Xunit;

public class QWCReaderTests
{
    // Carries the reserved app ID, so that a reserved app name is refused for its domain alone.
    private const string Mandatory = "<AppID>RESERVED-APP-ID-0001</AppID><AppDescription>Orders</AppDescription>" +
        "<UserName>clerk</UserName><OwnerID>{OWNER-1}</OwnerID><FileID>{FILE-1}</FileID><QBType>QBFS</QBType>";

    /// <summary>
    /// The same path Logger writes to; tests search the file's whole text, which also keeps lines
    /// from earlier runs.
    /// </summary>
    private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QWCLog.txt");

    /// <summary>
    /// Builds a description in memory, passed with false so the string is parsed as XML rather than
    /// opened as a path; an empty certURL still writes an empty CertURL element.
    /// </summary>
    private static QWCReader Service(string appName, string appURL, string support, string certURL)
    {
        return new QWCReader("<QBWCXML><AppName>" + appName + "</AppName><AppURL>" + appURL + "</AppURL><AppSupport>" +
            support + "</AppSupport><CertURL>" + certURL + "</CertURL>" + Mandatory + "</QBWCXML>", false);
    }

    [Fact]
    public void ReadsSoapFileWithDefaults()
    {
        string path = Path.GetTempFileName();
        // The XML declaration, comments and indentation are included and must not disturb parsing.
        File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<!-- orders -->\n<QBWCXML>\n  <AppName>Orders Sync</AppName>\n" +
            "  <AppURL>https://svc.example.com/qbwc</AppURL>\n  <AppSupport>https://svc.example.com/help</AppSupport>\n  " +
            Mandatory + "\n  <!-- every two minutes -->\n  <Scheduler><RunEveryNMinutes>2</RunEveryNMinutes></Scheduler>\n</QBWCXML>\n");

        QWCReader reader = new QWCReader(path, true);

        Assert.Equal("Orders Sync", reader.AppName);
        Assert.Equal("https://svc.example.com/qbwc", reader.AppURL);
        Assert.Equal("https://svc.example.com/help", reader.AppSupport);
        Assert.Equal("{FILE-1}", reader.FileID);
        // appType, Style and AuthFlags are absent from the file, so these asserts pin their
        // defaults.
        Assert.Equal("SOAP", reader.appType);
        Assert.Equal("Document", reader.Style);
        Assert.Equal("0xF", reader.AuthFlags);
        Assert.Equal("", reader.CertURL);
        Assert.Equal("", reader.AppDisplayName);
        // RunEveryNMinutes is turned into seconds: 2 minutes gives "120".
        Assert.Equal("120", reader.RunEvery);
        // The reader logs the file's text, so an element from it appears in the log.
        Assert.Contains("<AppName>Orders Sync</AppName>", File.ReadAllText(LogFile));
    }

    [Fact]
    public void ReadsRestString()
    {
        QWCReader reader = new QWCReader("<QBWCXML><AppName>Rest App</AppName><AppSupport>https://api.example.com/help</AppSupport>" +
            Mandatory + "<RestResources><serverVersionURL>https://api.example.com/sv</serverVersionURL>" +
            "<clientVersionURL>https://api.example.com/cv</clientVersionURL><authenticateURL>https://api.example.com/auth</authenticateURL>" +
            "<connectionErrorURL>https://api.example.com/ce</connectionErrorURL><sendRequestXMLURL>https://api.example.com/send</sendRequestXMLURL>" +
            "<receiveResponseXMLURL>https://api.example.com/recv</receiveResponseXMLURL><getLastErrorURL>https://api.example.com/err</getLastErrorURL>" +
            "<closeConnectionURL>https://api.example.com/close</closeConnectionURL></RestResources>" +
            "<Scheduler><RunEveryNSeconds>45</RunEveryNSeconds></Scheduler></QBWCXML>", false);

        // The RestResources element makes the type REST and leaves Style null, unlike the SOAP
        // default.
        Assert.Equal("REST", reader.appType);
        Assert.Equal("https://api.example.com/auth", reader.rest_authenticateURL);
        Assert.Equal("https://api.example.com/close", reader.rest_closeConnectionURL);
        // A REST URL missing from the file reads as an empty string, not null.
        Assert.Equal("", reader.rest_getInteractiveURLURL);
        Assert.Null(reader.Style);
        Assert.Equal("45", reader.RunEvery);
    }

    /// <summary>
    /// Cases in order: wrong root element, empty root, SOAP description without AppURL, and a REST
    /// description with only serverVersionURL, whose message names clientVersion as missing.
    /// </summary>
    [Theory]
    [InlineData("<Settings><AppName>x</AppName></Settings>", "Unexpected root doc: Settings")]
    [InlineData("<QBWCXML/>", "QWC XML has no inner data!")]
    [InlineData("<QBWCXML><AppName>x</AppName><AppID>1</AppID></QBWCXML>", "Web Service Description is missing AppURL field")]
    [InlineData("<QBWCXML><AppName>x</AppName><AppSupport>https://a.example.com/</AppSupport>" + Mandatory +
        "<RestResources><serverVersionURL>https://a.example.com/sv</serverVersionURL></RestResources></QBWCXML>",
        "Web Service Description is missing clientVersion field")]
    public void RefusesBadQwc(string qwc, string message)
    {
        Exception e = Assert.Throws<Exception>(() => new QWCReader(qwc, false));

        Assert.Equal(message, e.Message);
    }

    [Fact]
    public void RefusesMissingAppNameAndLogsIt()
    {
        // A missing AppName is refused even when other fields are present, and the log records it
        // under its own wording.
        Exception e = Assert.Throws<Exception>(() => new QWCReader("<QBWCXML><AppID>lost-name</AppID></QBWCXML>", false));

        Assert.Equal("Web Service Description is missing AppName field", e.Message);
        Assert.Contains("Appname is null", File.ReadAllText(LogFile));
    }

    [Fact]
    public void AcceptsServicesOnThisMachineOrPrivateNetwork()
    {
        // Plain http passes when the host is localhost or a 192.168 private address, with both
        // URLs on the same host.
        Assert.True(Service("Local", "http://localhost:8080/qbwc", "http://localhost:8080/help", "").Validate());
        Assert.True(Service("Office", "https://192.168.1.5/qbwc", "https://192.168.1.5/help", "").Validate());
    }

    /// <summary>
    /// The scheme, not text in the query, decides security; a host that only begins with localhost
    /// is public; a private support address does not match a public service host; a reserved name
    /// is refused on example.com despite the reserved app ID; differing single-label hosts give
    /// QBWC1073 or QBWC1072, while dotted hosts on different domains give the Cannot check
    /// messages.
    /// </summary>
    [Theory]
    [InlineData("Plain", "http://svchost/qbwc", "http://svchost/help", "", "is not on a secure (https) server")]
    [InlineData("Plain", "http://svchost/qbwc?next=https", "http://svchost/help", "", "is not on a secure (https) server")]
    [InlineData("Plain", "http://localhost.example.com/qbwc", "http://localhost.example.com/help", "", "is not on a secure (https) server")]
    [InlineData("Split", "https://svc.example.com/qbwc?from=http://localhost", "https://svc.other.com/help", "", "Support URL")]
    [InlineData("Split", "https://svc.example.com/qbwc", "https://10.1.2.3/help", "", "Support URL")]
    [InlineData("ReservedMakerService", "https://svc.example.com/qbwc", "https://svc.example.com/help", "", "Invalid application name")]
    [InlineData("Split", "https://svchost/qbwc", "https://otherhost/help", "", "QBWC1073")]
    [InlineData("Split", "https://svc.example.com/qbwc", "https://svc.other.com/help", "", "Cannot check that the application Split's Service URL and Support URL")]
    [InlineData("Split", "https://svchost/qbwc", "https://svchost/help", "https://otherhost/cert", "QBWC1072")]
    [InlineData("Split", "https://svc.example.com/qbwc", "https://svc.example.com/help", "https://svc.other.com/cert", "Cannot check that the application Split's Service URL and Certificate URL")]
    public void RefusesUnsafeService(string appName, string appURL, string support, string certURL, string message)
    {
        // Validate reports failure by throwing, and only part of the message is matched.
        Exception e = Assert.Throws<Exception>(() => Service(appName, appURL, support, certURL).Validate());

        Assert.Contains(message, e.Message);
    }

    [Fact]
    public void RefusesCertificateThatCannotBeVerified()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        X509Certificate2 cert = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "qwctest.pfx"), "");
        // Answers every request with 200, so that only the certificate check can refuse the service.
        Task.Run(() =>
        {
            // The loop has no exit; once listener.Stop runs, AcceptTcpClient throws a
            // SocketException, which ends the background task.
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (SslStream ssl = new SslStream(client.GetStream()))
                {
                    try
                    {
                        // A failed handshake or dropped connection that raises an IOException is
                        // swallowed so the loop goes on accepting.
                        ssl.AuthenticateAsServer(cert);
                        // One read takes up to 4096 bytes of the request, whose content is
                        // ignored, before the fixed reply is written.
                        ssl.Read(new byte[4096], 0, 4096);
                        byte[] ok = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        ssl.Write(ok, 0, ok.Length);
                    }
                    catch (IOException) { }
                }
            }
        });

        Exception e = Assert.Throws<Exception>(() => Service("Self", url + "/qbwc", url + "/help", "").Validate());

        Assert.StartsWith("QBWC1048", e.Message);
        listener.Stop();
    }

    [Fact]
    public void Dot2LongIP()
    {
        QWCReader reader = Service("Local", "http://localhost/qbwc", "http://localhost/help", "");

        // Each octet is weighted by a power of 256 from the right: 10 × 16777216 + 17 × 65536 + 2
        // × 256 + 2 = 168886786.
        Assert.Equal(168886786L, reader.Dot2LongIP("10.17.2.2"));
        // An empty string converts to 0 instead of throwing.
        Assert.Equal(0L, reader.Dot2LongIP(""));
    }
}
