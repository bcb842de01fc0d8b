// Stand-in for the Zeebe.Client package: an activated job.
namespace Zeebe.Client.Api.Responses;

public interface IJob
{
    long Key { get; }

    /// <summary>
    /// The job's variables as a JSON object string.
    /// </summary>
    string Variables { get; }

    int Retries { get; }
}
