/*
 * Marks a ZeebeWorker subclass with the job type it handles and the subscription limits that
 * ZeebeHandler applies.
 */
namespace Melnoren.Zeebe.Workers;

[AttributeUsage(AttributeTargets.Class)]
public class ZeebeTaskAttribute : Attribute
{
    public ZeebeTaskAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
    
    /// <summary>
    /// The defaults are 32 jobs active at once, 8 handler threads, a 30-second job timeout and no
    /// variable filter.
    /// </summary>
    public int MaxJobsActive { get; set; } = 32;
    
    public byte HandlerThreads { get; set; } = 8;

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    public string[] FetchVariables { get; set; } = Array.Empty<string>();
}
