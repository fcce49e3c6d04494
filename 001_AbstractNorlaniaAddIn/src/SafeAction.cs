/*
 * Runs delegates so that any exception is logged through Log.Error instead of propagating,
 * including corrupted-state exceptions, which the attribute lets catch blocks see. The
 * value-returning forms give back a fallback chosen by the caller when the delegate fails. The
 * InvokeUI forms run the delegate on the control's thread.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
namespace AbstractNorlaniaAddIn
{
    public static class SafeAction
    {
        [HandleProcessCorruptedStateExceptions]
        public static void Run(Action f, Func<string> logOnError = null)
        {
            try
            {
                f();
            }
            catch (Exception c)
            {
                LogError(c, logOnError);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static T Call<T>(Func<T> f, T resultOnError = default(T), Func<string> logOnError = null)
        {
            try
            {
                return f();
            }
            catch (Exception c)
            {
                LogError(c, logOnError);
            }
            return resultOnError;
        }

        [HandleProcessCorruptedStateExceptions]
        public static void InvokeUI(Control control, Action f, Func<string> logOnError = null)
        {
            try
            {
                // Control.Invoke blocks until the delegate has run on the control's UI thread and
                // rethrows any exception it throws here, where it is caught and logged.
                control.Invoke((MethodInvoker)delegate
                {
                    f();
                });
            }
            catch (Exception c)
            {
                LogError(c, logOnError);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static T InvokeUI<T>(Control control, Func<T> f, T resultOnError, Func<string> logOnError = null)
        {
            try
            {
                return (T)control.Invoke(f);
            }
            catch (Exception c)
            {
                LogError(c, logOnError);
            }
            return resultOnError;
        }

        [HandleProcessCorruptedStateExceptions]
        private static void LogError(Exception exception, Func<string> logOnError)
        {
            // The message delegate is called only on failure, so callers pay for building the text
            // only then. If the delegate throws, the error is logged with an empty message.
            string text = "";
            try
            {
                if (logOnError != null)
                {
                    text = logOnError();
                }
            }
            catch (Exception)
            {
            }
            Log.Error(text, exception);
        }
    }
}
