using System.Threading;
using System.Threading.Tasks;
using CalmeRel.Libraries;
using CalmeRel.Models;
using CalmeRel.Services;

namespace CalmeRel.EndpointFinders;

public class GoogleSheetsEndpointFinder : IEndpointFinder
{
    private readonly IFlurlService _flurlService;

    public GoogleSheetsEndpointFinder(IFlurlService flurlService)
    {
        _flurlService = flurlService;
    }

    public async Task<ApiEndpoint> GetAsync(CancellationTokenSource tcs)
    {
        string apiKey = Config.SpreadsheetKey;
        // The published spreadsheet comes back as CSV text, and ApiEndpoint is built from that raw
        // response. The key comes from Config.
        string requestUrl = $"https://docs.google.com/spreadsheets/d/e/{apiKey}/pub?output=csv";

        // The token source is passed through so the fetch can be cancelled.
        string response = await _flurlService.GetStringAsync(requestUrl, tcs);

        return new ApiEndpoint(response);
    }
}
