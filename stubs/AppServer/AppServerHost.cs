// Stand-in for the SDK's backend, in memory: starts the server — Kestrel on 127.0.0.1 only, HTTPS with
// a self-signed certificate made at start (SAN 127.0.0.1 and localhost), whose public part is written
// to a file for clients to trust. The SDK sends PATCH, PUT and DELETE as a POST form with a _method
// field; that field becomes the request's method before routing. Every area (a static class with
// Map(WebApplication, Store)) in this assembly is mapped, so a new area is a new file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace AppServer
{
	public static class AppServerHost
	{
		/// <summary>The seed file beside this assembly.</summary>
		public static string DefaultSeedFile
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(AppServerHost).Assembly.Location), "seed.json"); }
		}

		/// <summary>
		/// Starts the server on the port (0: a free one). Returns its base URL (https://127.0.0.1:PORT),
		/// the certificate file (PEM; certFile, or a new temporary file) and a stop action.
		/// </summary>
		public static (string url, string certFile, Action stop) Start(int port, string seedFile = null, string certFile = null)
		{
			Store store = new Store(seedFile ?? DefaultSeedFile);
			X509Certificate2 certificate = MakeCertificate();
			if (certFile == null) certFile = Path.Combine(Path.GetTempPath(), "appserver-" + Guid.NewGuid().ToString("N") + ".pem");
			File.WriteAllText(certFile, certificate.ExportCertificatePem());

			WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
			WebApplication app = builder.Build();

			app.Use(async (context, next) => {
				if (HttpMethods.IsPost(context.Request.Method) && context.Request.HasFormContentType)
				{
					IFormCollection form = await context.Request.ReadFormAsync();
					string method = form["_method"];
					if (!string.IsNullOrEmpty(method)) context.Request.Method = method.ToUpperInvariant();
				}
				await next();
			});
			app.UseRouting();
			foreach (MethodInfo map in Areas()) map.Invoke(null, new object[] { app, store });

			app.StartAsync().GetAwaiter().GetResult();
			string url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			return (url, certFile, () => { app.StopAsync().GetAwaiter().GetResult(); ((IDisposable)app).Dispose(); });
		}

		static MethodInfo[] Areas()
		{
			return typeof(AppServerHost).Assembly.GetTypes()
				.Select(t => t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(WebApplication), typeof(Store) }, null))
				.Where(m => m != null)
				.OrderBy(m => m.DeclaringType.Name, StringComparer.Ordinal)
				.ToArray();
		}

		static X509Certificate2 MakeCertificate()
		{
			using (RSA key = RSA.Create(2048))
			{
				CertificateRequest request = new CertificateRequest("CN=AppServer stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddIpAddress(IPAddress.Loopback);
				names.AddDnsName("localhost");
				request.CertificateExtensions.Add(names.Build());
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
				using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				{
					// Loaded again from PKCS#12 so the private key is usable by the TLS stack.
					return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
				}
			}
		}
	}
}
