// Stand-in for the CRM web API client library's logging interface (Act.WebAPI.ILogSupport).
using System;
using System.Runtime.CompilerServices;

namespace Act.WebAPI
{
    public interface ILogSupport
    {
        void LogError(Exception exception, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "", [CallerLineNumber] int lineNumber = 0);
        void LogDebug(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "");
        void LogDebug(bool condition, string message, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "");
        void BeginMethod([CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "");
        void EndMethod([CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "");
    }
}
