namespace LorviVia.aspects
{
    /// <summary>
    /// Marks the classes, methods and constructors whose calls are logged. No weaver is applied in
    /// this build, so the attribute only marks them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor)]
    public class LoggingAspectAttribute : Attribute
    {
    }
}
