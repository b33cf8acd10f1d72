/*
 * Wraps Logger so that every message is tagged with the calling file, member and, for errors, the
 * line number, all filled in by caller-info attributes. LogError picks a format by exception type.
 * BeginMethod and EndMethod write ">>" and "<<" markers to trace entry and exit. Every method
 * writes through Logger.WriteDebug under the source "ActOutlookAddin", so output appears only when
 * Logger has debug logging enabled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Act.WebAPI;
using Act.WebAPI.Exceptions;

namespace Act.Outlook.API.Services.Logging
{
    public class LogSupport : ILogSupport
    {
        private readonly Logger _log;

        public Logger LogWriter => _log;

        public bool LogEmailBody => _log.LogEmailBodies;

        private const string LogSource = "ActOutlookAddin";

        public LogSupport()
        {
            _log = new Logger();
        }

        /// <summary>
        /// Callers normally pass only the exception; the compiler supplies the file path, member
        /// name and line number.
        /// </summary>
        public void LogError(Exception exception, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "", [CallerLineNumber] int lineNumber = 0)
        {
            var typeName = GetTypeName(filePath, methodName, lineNumber);

            switch (exception)
            {
                // Web API errors log their HTTP status code, COM errors log their HRESULT,
                // cancellations log a fixed message, and any other exception logs just its
                // Message.
                case WebApiException webApiException:
                    _log.WriteDebug(LogSource, $"{typeName} * WebApiException: {webApiException.StatusCode} {webApiException.Message}");
                    break;

                case COMException comException:
                    _log.WriteDebug(LogSource, $"{typeName} * COMException: {comException.ErrorCode} {comException.Message}");
                    break;

                case TaskCanceledException _:
                    _log.WriteDebug(LogSource, $"{typeName} @ TaskCanceledException: No Token (Task Cancelled)");
                    break;

                default:
                    _log.WriteDebug(LogSource, $"{typeName} @ failed: {exception.Message}");
                    break;
            }
        }

        public void LogDebug(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "")
        {
            var typeName = GetTypeName(filePath, methodName);
            _log.WriteDebug(LogSource, $"{typeName} {message}");
        }

        /// <summary>
        /// The condition lets a caller log selectively without wrapping the call in an if; when the
        /// condition is false, nothing is formatted.
        /// </summary>
        public void LogDebug(bool condition, string message, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "")
        {
            if (!condition)
            {
                return;
            }

            var typeName = GetTypeName(filePath, methodName);
            _log.WriteDebug(LogSource, $"{typeName} {message}");
        }

        /// <summary>
        /// Entry and exit markers carry no line number, so they read as "File.Method(0)".
        /// </summary>
        public void BeginMethod([CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "")
        {
            var typeName = GetTypeName(filePath, methodName);
            _log.WriteDebug(LogSource, $">>{typeName}");
        }

        public void EndMethod([CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "")
        {
            var typeName = GetTypeName(filePath, methodName);
            _log.WriteDebug(LogSource, $"<<{typeName}");
        }

        private string GetTypeName(string filePath, string methodName, int lineNumber = 0)
        {
            return $"{System.IO.Path.GetFileNameWithoutExtension(filePath)}.{methodName}({lineNumber})";
        }
    }
}
