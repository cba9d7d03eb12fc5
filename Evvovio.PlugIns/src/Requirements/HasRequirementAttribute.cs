using System;

namespace Evvovio.PlugIns.Requirements;

/// <summary>
/// Restricts a plug-in class to one kind of process. A plug-in without it is loaded in every process.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class HasRequirementAttribute : Attribute
{
    public HasRequirementAttribute(ProcessType processType)
    {
        ProcessType = processType;
    }

    public ProcessType ProcessType { get; }
}
