using System.Reflection;

namespace Evvovio.CodeGeneration;

/// <summary>A code provider or aspect that has to initialize the loaded assembly.</summary>
public interface IRuntimeInitialization
{
    void Initialize(Assembly assembly, ModelDescription modelDescription);
}
