using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability
{
  /// <summary>
  /// Wraps one HttpClient per check and keeps the certificate validation result of the last TLS
  /// handshake it saw.
  /// </summary>
  internal class HttpClientForAvailabilityCheck : IDisposable
  {
    private readonly HttpClient httpClient;
    /// <summary>
    /// Stays null if no handshake ran, for example on plain http or when the connection failed
    /// before TLS.
    /// </summary>
    private ServerCertificateValidationResultDto latestValidationResult;
    private bool disposedValue;

    public HttpClientForAvailabilityCheck(TimeSpan timeout)
    {
      var httpClientHandler = new HttpClientHandler
      {
        ServerCertificateCustomValidationCallback = ServerCertificateCustomValidationCallback
      };

      httpClient = new HttpClient(httpClientHandler)
      {
        Timeout = timeout
      };
    }

    /// <summary>
    ///   Send the Http request.
    /// </summary>
    /// <param name="request"> </param>
    /// <param name="completionOption"> </param>
    /// <returns></returns>
    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption)
    {
      return httpClient.SendAsync(request, completionOption);
    }

    /// <summary>
    ///   Returns the latest <see cref="ServerCertificateValidationResultDto" /> that has been populated through the
    ///   <see cref="ServerCertificateCustomValidationCallback" />.
    /// </summary>
    /// <returns></returns>
    public ServerCertificateValidationResultDto GetLatestServerCertificateValidationResult()
    {
      return latestValidationResult;
    }

    /// <summary>
    ///   A custom certificate validation must be in place to get the full compatibility with the certificate validation path,
    ///   and especially the certificate errors. The Microsoft <see cref="HttpClientHandler" /> in .Net Framework is limited
    ///   to populate the Http exception with an
    ///   <see cref="System.Security.Authentication.AuthenticationException" />, if the server certificate does not pass the
    ///   validation. This <see cref="System.Security.Authentication.AuthenticationException" /> does neither contain the certificate error details.
    /// </summary>
    private bool ServerCertificateCustomValidationCallback(HttpRequestMessage httpRequestMessage, System.Security.Cryptography.X509Certificates.X509Certificate2 x509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain x509Chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
      // Any SslPolicyErrors flag, such as RemoteCertificateNameMismatch, makes the validation
      // fail.
      bool wasSuccessful = sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
      // Overwritten on each callback, so only the most recent handshake is kept.
      latestValidationResult = new ServerCertificateValidationResultDto
      {
        WasSuccessful = wasSuccessful,
        SslPolicyErrors = sslPolicyErrors,
        StatusInformation = x509Chain.ChainStatus?.Select(chainStatus => new X509ChainStatusForAvailabilityCheck(chainStatus)).ToList()
                            ?? Enumerable.Empty<X509ChainStatusForAvailabilityCheck>()
      };

      // Returning false makes the request fail, which the checkers map to InvalidCertificate.
      return wasSuccessful;
    }

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// The flag makes repeated Dispose calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          httpClient?.Dispose();
        }

        disposedValue = true;
      }
    }
  }
}
