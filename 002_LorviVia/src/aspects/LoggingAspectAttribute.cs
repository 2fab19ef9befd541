using AspectInjector.Broker;
using log4net;

namespace LorviVia.aspects
{
    /// <summary>
    /// The logging aspect: before and after each call of a marked method or constructor (of every one of a
    /// marked class) it writes "Name() - Start" / "Name() - End" at debug level to the logger of the called class.
    /// </summary>
    [Aspect(Scope.Global)]
    [Injection(typeof(LoggingAspectAttribute))]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor)]
    public class LoggingAspectAttribute : Attribute
    {
        [Advice(Kind.Before, Targets = Target.Method | Target.Constructor)]
        public void LogStart([Argument(Source.Name)] string name, [Argument(Source.Type)] Type type)
            => Log(type, name + "() - Start");

        [Advice(Kind.After, Targets = Target.Method | Target.Constructor)]
        public void LogEnd([Argument(Source.Name)] string name, [Argument(Source.Type)] Type type)
            => Log(type, name + "() - End");

        private static void Log(Type type, string message)
        {
            var logger = LogManager.GetLogger(type);
            if (logger.IsDebugEnabled) logger.Debug(message);
        }
    }
}
