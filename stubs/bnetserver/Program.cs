// Stand-in for the game's login server bnetserver.exe, which can't be had here. It does no login;
// it only lets the launchers find, start, probe and stop a login server on this machine.
// Like the real server it reads bnetserver.conf beside the exe: BindIP (0.0.0.0), BattlenetPort
// (1119, the login port), LoginREST.Port (8081, the REST port), and CertificatesFile and
// PrivateKeyFile (a PEM certificate chain and a PEM private key, relative to the exe's folder).
// With both files set, the login port speaks TLS and sends that chain; without them it only
// accepts connections. A missing port or file ends it with code 1. It ends on the console
// commands "server shutdown" and "server exit" (a leading "." is allowed), not on closed input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

static class Program
{
    static int Main()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        var conf = StubConf.Read(Path.Combine(dir, "bnetserver.conf"));
        try
        {
            string chain = StubConf.Get(conf, "CertificatesFile", ""), key = StubConf.Get(conf, "PrivateKeyFile", "");
            X509Certificate2 cert = chain != "" && key != "" ? Load(Path.Combine(dir, chain), Path.Combine(dir, key)) : null;
            StubConf.Listen(conf, "BattlenetPort", 1119, c =>
            {
                if (cert == null) return;
                using (var tls = new SslStream(c.GetStream()))
                    tls.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
            });
            StubConf.Listen(conf, "LoginREST.Port", 8081, c => { });
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("bnetserver: " + ex.Message);
            return 1;
        }
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string cmd = line.Trim().TrimStart('.').ToLowerInvariant();
            if (cmd.StartsWith("server shutdown") || cmd.StartsWith("server exit")) return 0;
        }
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>The PEM chain (leaf first) and the PEM key, joined into a certificate with its key.</summary>
    static X509Certificate2 Load(string chainFile, string keyFile)
    {
        var chain = new List<X509CertificateEntry>();
        using (var r = new StreamReader(chainFile))
        {
            var pem = new PemReader(r);
            object o;
            while ((o = pem.ReadObject()) != null)
                if (o is Org.BouncyCastle.X509.X509Certificate) chain.Add(new X509CertificateEntry((Org.BouncyCastle.X509.X509Certificate)o));
        }
        object k;
        using (var r = new StreamReader(keyFile)) k = new PemReader(r).ReadObject();
        var key = k is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)k).Private : (AsymmetricKeyParameter)k;
        var store = new Pkcs12StoreBuilder().Build();
        store.SetKeyEntry("bnetserver", new AsymmetricKeyEntry(key), chain.ToArray());
        using (var pfx = new MemoryStream())
        {
            store.Save(pfx, "bnetserver".ToCharArray(), new SecureRandom());
            return new X509Certificate2(pfx.ToArray(), "bnetserver", X509KeyStorageFlags.Exportable);
        }
    }
}
