/*
 * Probes a backend with one GET to its api/info path, sent through an
 * HttpClientForAvailabilityCheck with a 60-second timeout, and classifies the outcome as a
 * BackendAvailabilityType. If the send throws, the exception kind decides the type. If a response
 * arrives, its status and substring checks on its buffered body decide it. The body and the
 * certificate result from the TLS handshake are returned with the type in a
 * BackendAvailabilityDto.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading.Tasks;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation;
using static IXSALIA.Library.Utils.Common.CheckUtils;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Backend
{
  public static class BackendAvailabilityChecker
  {
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

    public static async Task<BackendAvailabilityDto> GetBackendAvailability(Uri backendUri)
    {
      EnsureNotNull(backendUri);

      // preset the type as unknown
      BackendAvailabilityType availabilityType = BackendAvailabilityType.Unknown;
      Exception checkError = null;
      string checkResponseContent = null;

      HttpResponseMessage response = null;

      ServerCertificateValidationResultDto serverCertificateValidationResult;

      using(HttpClientForAvailabilityCheck httpClient = new HttpClientForAvailabilityCheck(Timeout))
      {
        Uri backendCheckRequestUri = GetBackendCheckRequestUri(backendUri);

        try
        {
          // ResponseContentRead buffers the whole body before SendAsync completes, so the timeout
          // covers the download and the body can be read twice below.
          response = await httpClient.SendAsync(
            new HttpRequestMessage(HttpMethod.Get, backendCheckRequestUri),
            HttpCompletionOption.ResponseContentRead);
        }
        catch(HttpRequestException hre) when(hre.InnerException is AuthenticationException || hre.InnerException?.InnerException is AuthenticationException)
        {
          // TLS validation failures arrive as an AuthenticationException one or two levels inside
          // HttpRequestException, so this filtered clause must stay before the general one.
          availabilityType = BackendAvailabilityType.InvalidCertificate;
        }
        catch(HttpRequestException hre)
        {
          availabilityType = BackendAvailabilityType.Unavailable;
          checkError = hre;
        }
        catch(TaskCanceledException)
        {
          // HttpClient reports an exceeded Timeout as a TaskCanceledException.
          availabilityType = BackendAvailabilityType.Timeout;
        }
        catch(Exception ex)
        {
          availabilityType = BackendAvailabilityType.Unknown;
          checkError = ex;
        }

        // Null when the validation callback never ran, as for a plain http URI or a failure before
        // the handshake.
        serverCertificateValidationResult = httpClient.GetLatestServerCertificateValidationResult();
      }

      if(response != null)
      {
        checkResponseContent = await response.Content.ReadAsStringAsync();
        if(response.IsSuccessStatusCode)
        {
          if(await IsHttpResponseMessageFromBackend(response))
          {
            availabilityType = BackendAvailabilityType.Available;
          }
          else
          {
            availabilityType = BackendAvailabilityType.ReceiverAvailableButNoBackend;
          }
        }
        else if(IsServerCannotStart(checkResponseContent))
        {
          // A non-success status whose body holds this viewport meta tag counts as
          // ServerCannotStart; every other non-success status stays Unknown.
          availabilityType = BackendAvailabilityType.ServerCannotStart;
        }
        else
        {
          availabilityType = BackendAvailabilityType.Unknown;
        }
      }

      return new BackendAvailabilityDto
      {
        AvailabilityType = availabilityType,
        CheckResponseContent = checkResponseContent,
        CheckError = checkError,
        ServerCertificateValidationResult = serverCertificateValidationResult
      };
    }

    private static Uri GetBackendCheckRequestUri(Uri backendUri)
    {
      EnsureNotNull(backendUri);
      return new Uri(backendUri.AbsoluteUri + "api/info");
    }

    private static async Task<bool> IsHttpResponseMessageFromBackend(HttpResponseMessage response)
    {
      EnsureNotNull(response);
      string responseString = await response.Content.ReadAsStringAsync();
      // These are plain substring tests, not JSON parsing: any body containing all four names
      // counts as the backend, and a single missing name gives ReceiverAvailableButNoBackend.
      return responseString.Contains("CustomerName") &&
             responseString.Contains("SerialNumber") &&
             responseString.Contains("ServerVersion") &&
             responseString.Contains("ServerState");
    }

    private static bool IsServerCannotStart(string responseContent)
    {
      EnsureNotNull(responseContent);
      return responseContent.Contains("<meta name=\"viewport\" content=\"width=device-width\" />");
    }
  }
}
