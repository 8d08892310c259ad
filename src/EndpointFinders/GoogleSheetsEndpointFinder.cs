/*
 * Finds the API endpoint by downloading a published Google Sheets document as CSV through the
 * injected Flurl service. The raw text goes unparsed to the ApiEndpoint constructor. The sheet is
 * chosen by Config.SpreadsheetKey.
 */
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

    public async Task<ApiEndpoint> GetAsync(CancellationTokenSource cts)
    {
        string spreadsheetKey = Config.SpreadsheetKey;
        string requestUrl = $"https://docs.google.com/spreadsheets/d/e/{spreadsheetKey}/pub?output=csv";

        // The token of the source is passed as ct so the fetch can be cancelled.
        string response = await _flurlService.GetStringAsync(requestUrl, null, ct: cts.Token);

        // Any parsing of the CSV happens inside ApiEndpoint.
        return new ApiEndpoint(response);
    }
}
