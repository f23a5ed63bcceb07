/*
 * Serializable connection settings covering retries, request pause, read size, timeout and the
 * protocol config, which defaults to a ProtocolConfig holding default models.
 */
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

public class SettingsModel : IModel
{
    [JsonProperty]
    public int RetriesCount { get; set; }

    [JsonProperty]
    public int RequestPause { get; set; } = 20;

    [JsonProperty]
    public int MaxReadBytes { get; set; } = 2;

    [JsonProperty]
    public int ConnectionTimeout { get; set; } = 1000;

    [JsonProperty]
    public ProtocolConfig ProtocolConfig { get; set; } = new();
}
