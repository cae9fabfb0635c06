/*
 * Exception that carries a second, nested exception beside the usual inner one. The nested
 * exception goes through serialization under the key "NestedException": GetObjectData writes it
 * and the protected constructor reads it back. ToString prints the type, message, inner and nested
 * exceptions in marked blocks.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace b
{
  [Serializable]
  internal class ModuleLoadExceptionHandlerException : ModuleLoadException
  {
    private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
    private System.Exception nestedException;
    
    protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      NestedException = (System.Exception) info.GetValue("NestedException", typeof (System.Exception));
    }

      public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
    {
      NestedException = nestedException;
    }

    public System.Exception NestedException
    {
        get { return this.nestedException; }
        set { this.nestedException = value; }
    }

    /// <summary>
    /// A missing message, inner or nested exception prints as an empty string, so a null does not
    /// break the format.
    /// </summary>
    public override string ToString()
    {
      object[] args = new object[4]
      {
        this.GetType(),
        this.Message ?? string.Empty,
        this.InnerException != null ? this.InnerException.ToString() : string.Empty,
        this.NestedException != null ? this.NestedException.ToString() : string.Empty
      };
      return string.Format(formatString, args);
    }

    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("NestedException", this.NestedException, typeof (System.Exception));
    }
  }
}
