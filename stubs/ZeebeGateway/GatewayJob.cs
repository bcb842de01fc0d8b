// Stand-in for the Zeebe gateway: one job, kept in memory.
using System.Text.Json.Nodes;

public class GatewayJob
{
    public long Key { get; set; }

    public string Type { get; set; } = string.Empty;

    public string State { get; set; } = "activatable";

    public JsonObject Variables { get; set; } = new();

    public int Retries { get; set; } = 3;

    public string? ErrorMessage { get; set; }

    internal DateTime Deadline { get; set; }

    internal bool IsActivatable(string type)
    {
        // Timed-out jobs keep the state activated until they are polled again, whereas Zeebe's
        // broker times them out by itself.
        return Type == type && (State == "activatable" || State == "activated" && Deadline < DateTime.UtcNow);
    }
}
