// The stand-in AMC service. The real AMC service is a Windows service that commands the managed DASH computers;
// this plain stand-in answers the AMC console's REST commands (POST https://localhost:3276/AMCServices/<command>)
// from state kept in memory, seeded from seed.json beside it, and commands no real computer.
// Start: dotnet run --project stubs/AMCService [--port N] [--seed file]   (or environment variable AMC_SERVICE_PORT)
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AMCService;

int port = int.TryParse(Environment.GetEnvironmentVariable("AMC_SERVICE_PORT"), out int envPort) ? envPort : 3276;
string seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port")
    {
        port = int.Parse(args[i + 1]);
    }
    else if (args[i] == "--seed")
    {
        seedPath = args[i + 1];
    }
}

State state = new State(seedPath);
WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, listen => listen.UseHttps(MakeCertificate())));
WebApplication app = builder.Build();

// Every request is answered with HTTP 200; errors travel in the reply's "error" member.
app.Run(async context =>
{
    string path = context.Request.Path.Value ?? "";
    string command = path.StartsWith("/AMCServices/", StringComparison.OrdinalIgnoreCase) ? path.Substring("/AMCServices/".Length) : path;
    string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    string reply = state.Handle(command, body);
    context.Response.StatusCode = 200;
    context.Response.ContentType = "application/json; charset=utf-8";
    await context.Response.WriteAsync(reply);
});

Console.WriteLine("AMC stand-in service listening on https://localhost:" + port);
app.Run();

// A self-signed certificate for localhost, made at start (re-imported from PFX so that Kestrel can use its key on Linux).
static X509Certificate2 MakeCertificate()
{
    using RSA rsa = RSA.Create(2048);
    CertificateRequest request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(IPAddress.Loopback);
    names.AddIpAddress(IPAddress.IPv6Loopback);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
    using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}
