// Stand-in for the Zeebe.Client package: the client of one gateway.
using Zeebe.Client.Api.Commands;
using Zeebe.Client.Api.Worker;

namespace Zeebe.Client;

public interface IZeebeClient : IJobClient
{
    GatewayCommand TopologyRequest();

    JobWorkerBuilder NewWorker();
}
