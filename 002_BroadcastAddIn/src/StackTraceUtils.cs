/*
 * Builds a diagnostic text for an exception: the messages of the exception and each inner
 * exception, one per line, followed by the call stack at the point of formatting (not the stack
 * where the exception was thrown). Stack frames from the logging helpers are left out. Each kept
 * frame is written as its declaring type, its method name and parameter list, and, when available,
 * its file and line.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Timers;

#pragma warning disable 1591

namespace Broadcast.AddIn
{
    public static class StackTraceUtils
    {
        public static string FormatStackTrace(this Exception exception)
        {
            // The message block ends with a newline, so the stack listing starts on its own line.
            // A null exception yields only the stack.
            return FlattenException(exception) + CurrentStackLog();
        }

        private static string FlattenException(Exception exception)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Walks from the outermost to the innermost exception. For example, outer "A" wrapping
            // "B" gives "A\nB\n".
            while (exception != null)
            {
                stringBuilder.Append(exception.Message);
                stringBuilder.Append(Environment.NewLine);
                exception = exception.InnerException;
            }
            return stringBuilder.ToString();
        }

        private static string CurrentStackLog()
        {
            var stringBuilder = new StringBuilder();
            // Passing true asks for file and line data, which is only present when debug symbols
            // can be found.
            var stackTrace = new StackTrace(true);
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                StackFrame stackFrame = stackTrace.GetFrame(i);
                if (IsMethodToBeIncluded(stackFrame))
                {
                    stringBuilder.AppendLine(MethodCallLog(stackFrame));
                }
            }
            return stringBuilder.ToString();
        }

        private static bool IsMethodToBeIncluded(StackFrame StackMethod)
        {
            MethodBase StaticMethod = StackMethod.GetMethod();
            // Dropping frames from Log, this class and BroadcastTraceListener makes the listing
            // start at the code that asked for logging. Frames whose method has no declaring type
            // are dropped too.
            if ((StaticMethod.DeclaringType != null)
                &&
                (StaticMethod.DeclaringType != typeof(Log))
                &&
                (StaticMethod.DeclaringType != typeof(StackTraceUtils))
                &&
                (StaticMethod.DeclaringType != typeof(BroadcastTraceListener)))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        private static string MethodCallLog(StackFrame MethodCall)
        {

            StringBuilder ArgsList = new StringBuilder();
            MethodBase StaticMethod = MethodCall.GetMethod();

            ArgsList.Append(StaticMethod.DeclaringType + " ");
            ArgsList.Append(StaticMethod.Name + "(");
            ParameterInfo[] parameters = StaticMethod.GetParameters();

            // For example, Foo.Bar(int x, string s) renders as "Foo Bar(System.Int32 x,
            // System.String s)".
            for (int i = 0; i < parameters.Length; i++)
            {
                
                ParameterInfo parameter = parameters[i];
                if (i > 0)
                {
                    ArgsList.Append(", ");
                }
                ArgsList.Append(
                parameter.ParameterType + " " + parameter.Name);
                
            }
            ArgsList.Append(")");

            string FileName = MethodCall.GetFileName();
            // Without symbols the file name is null or empty, so the location suffix is omitted.
            if (!string.IsNullOrEmpty(FileName))
            {
                ArgsList.Append(" [");
                ArgsList.Append(FileName);
                ArgsList.Append(": ");
                ArgsList.Append(MethodCall.GetFileLineNumber().ToString());
                ArgsList.Append("]");
            }
            return ArgsList.ToString();

        }

    }
}
