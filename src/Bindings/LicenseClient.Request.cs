using System.Threading.Tasks;

namespace Bindings;

public partial class LicenseClient
{
    /// <summary>
    /// Every value travels in the query string, so a request is a plain GET; the body is returned
    /// as text whatever the status code, and the caller reads the status field from it.
    /// </summary>
    private async Task<string> SendRequestAsync(string url)
    {
        using var response = await _httpClient.GetAsync(url);
        return await response.Content.ReadAsStringAsync();
    }
}
