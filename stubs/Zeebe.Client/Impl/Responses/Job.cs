// Stand-in for the Zeebe.Client package: a job as the gateway returns it.
using Zeebe.Client.Api.Responses;

namespace Zeebe.Client.Impl.Responses;

internal record Job(long Key, string Variables, int Retries) : IJob;
