/*
 * Checks a frontend by sending one GET straight to the given URI with a 20-second timeout, then
 * classifies the result as a FrontendAvailabilityType. It follows the same flow as the backend
 * check with three differences: it returns no body, it treats every non-success status as
 * Unavailable, and it recognises the frontend by a single meta tag in the HTML.
 */
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation;
using static IXSALIA.Library.Utils.Common.CheckUtils;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Frontend
{
  public static class FrontendAvailabilityChecker
  {
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    public static async Task<FrontendAvailabilityDto> GetFrontendAvailability(Uri frontendUri)
    {
      EnsureNotNull(frontendUri);

      // preset the type as unknown
      FrontendAvailabilityType availabilityType = FrontendAvailabilityType.Unknown;
      Exception checkError = null;

      HttpResponseMessage response = null;

      ServerCertificateValidationResultDto serverCertificateValidationResult;

      using(HttpClientForAvailabilityCheck httpClient = new HttpClientForAvailabilityCheck(Timeout))
      {
        try
        {
          // No path is appended here; the page at frontendUri itself is fetched and buffered.
          response = await httpClient.SendAsync(
            new HttpRequestMessage(HttpMethod.Get, frontendUri),
            HttpCompletionOption.ResponseContentRead);
        }
        catch(HttpRequestException hre) when(hre.InnerException is AuthenticationException || hre.InnerException?.InnerException is AuthenticationException)
        {
          availabilityType = FrontendAvailabilityType.InvalidCertificate;
        }
        catch(HttpRequestException hre)
        {
          availabilityType = FrontendAvailabilityType.Unavailable;
          checkError = hre;
        }
        catch(TaskCanceledException tce)
        {
          // Unlike the backend check, the cancellation exception is kept as the check error.
          availabilityType = FrontendAvailabilityType.Timeout;
          checkError = tce;
        }
        catch(Exception ex)
        {
          availabilityType = FrontendAvailabilityType.Unknown;
          checkError = ex;
        }

        // Read after the send, so it reflects this request's handshake; it is null if no TLS
        // validation took place.
        serverCertificateValidationResult = httpClient.GetLatestServerCertificateValidationResult();
      }

      if(response != null)
      {
        if(response.IsSuccessStatusCode)
        {
          if(await IsHttpResponseMessageFromFrontend(response))
          {
            availabilityType = FrontendAvailabilityType.Available;
          }
          else
          {
            availabilityType = FrontendAvailabilityType.ReceiverAvailableButNoFrontend;
          }
        }
        else
        {
          // Any non-success status, even 500, gives Unavailable; the frontend has no
          // ServerCannotStart case.
          availabilityType = FrontendAvailabilityType.Unavailable;
        }
      }

      return new FrontendAvailabilityDto
      {
        AvailabilityType = availabilityType,
        CheckError = checkError,
        ServerCertificateValidationResult = serverCertificateValidationResult
      };
    }

    private static async Task<bool> IsHttpResponseMessageFromFrontend(HttpResponseMessage response)
    {
      EnsureNotNull(response);
      var responseString = await response.Content.ReadAsStringAsync();
      // This is an exact substring match, so a different attribute order, different spacing or a
      // missing self-closing slash in the page yields ReceiverAvailableButNoFrontend.
      return responseString.Contains("<meta name=\"application-name\" content=\"Timemaster\"/>");
    }
  }
}
