// Stand-in for the Zeebe.Client package: completes or fails jobs.
using Zeebe.Client.Api.Commands;

namespace Zeebe.Client.Api.Worker;

public interface IJobClient
{
    GatewayCommand NewCompleteJobCommand(long jobKey);

    GatewayCommand NewFailCommand(long jobKey);
}
