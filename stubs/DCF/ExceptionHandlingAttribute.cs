// Stand-in for the agent framework's exception-handling attribute: the agent host can't be had here.
using System;

namespace DCF.Common
{
    /// <summary>
    ///     Names an exception a method throws.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ExceptionHandlingAttribute : Attribute
    {
        public Type ThrownException { get; set; }

        public Type UnitTestGeneratedException { get; set; }
    }
}
