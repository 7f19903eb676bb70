// Stand-in for the mail server the error report is sent to: SMTP on this machine, STARTTLS with a
// certificate for localhost made at start and written as PEM (trust it through SSL_CERT_FILE), each
// mail printed and stored as a .eml file. Usage: MailServer [--port 25] [--cert mail.crt] [--dir mails]
using System;
using System.Buffers;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using SmtpServer;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

public class MailServer : MessageStore
{
    readonly string folder;
    SmtpServer.SmtpServer server;
    readonly CancellationTokenSource stop = new CancellationTokenSource();
    public int received;
    public event Action<MimeMessage> onMail;

    public MailServer(string folder) { this.folder = folder; }

    public static void Main(string[] args)
    {
        int port = 25;
        string cert = "mail-stand-in.crt", dir = "mails";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--cert") cert = args[i + 1];
            else if (args[i] == "--dir") dir = args[i + 1];
        }
        var mailServer = new MailServer(dir);
        mailServer.Start(port, cert);
        Console.WriteLine("Mail server stand-in on localhost:" + port + "; trust " + Path.GetFullPath(cert) + " (SSL_CERT_FILE)");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Makes a certificate for localhost, writes it as PEM and listens.</summary>
    public void Start(int port, string certFile)
    {
        Directory.CreateDirectory(folder);
        var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        File.WriteAllText(certFile, certificate.ExportCertificatePem() + "\n");
        certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);

        ISmtpServerOptions options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(builder => builder.Port(port).Certificate(certificate))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(this);
        server = new SmtpServer.SmtpServer(options, services);
        server.StartAsync(stop.Token);
    }

    public void Stop() { stop.Cancel(); }

    public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        MimeMessage mail = MimeMessage.Load(new MemoryStream(buffer.ToArray()));
        int n = Interlocked.Increment(ref received);
        mail.WriteTo(Path.Combine(folder, n + ".eml"));
        Console.WriteLine("Mail " + n + " over " + (context.Pipe.IsSecure ? "TLS" : "plain SMTP") + " from " + mail.From + " to " + mail.To + ": " + mail.Subject);
        Console.WriteLine(mail.TextBody);
        onMail?.Invoke(mail);
        return Task.FromResult(SmtpResponse.Ok);
    }
}
