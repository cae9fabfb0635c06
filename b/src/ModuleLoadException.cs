using System;
using System.Runtime.Serialization;

namespace b
{
  /// <summary>
  /// The exception a mixed assembly raises when its module fails to load; the base of
  /// ModuleLoadExceptionHandlerException.
  /// </summary>
  [Serializable]
  internal class ModuleLoadException : Exception
  {
    public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

    public ModuleLoadException(string message) : base(message)
    {
    }

    public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
