// Stand-in for the device class library DRAVEVIO.Robotics.Dcl: the trace, the exception
// helpers and the device platform that TAF uses, without a teach pendant device behind them.
using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// The teach pendant platforms.
    /// </summary>
    public enum DevicePlatform
    {
        TPUSx1_0 = 0,
        TPUSx2_0 = 1,
        TPUSx3_0 = 2
    }

    /// <summary>
    /// Writes the trace to standard error.
    /// </summary>
    public static class NetTrace
    {
        /// <summary>
        /// Writes a formatted trace text.
        /// </summary>
        public static void Write(string format, params object[] args)
        {
            Console.Error.Write(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    /// <summary>
    /// The state of the device.
    /// </summary>
    public static class DclBase
    {
        /// <summary>
        /// Gets/sets the platform of the device.
        /// </summary>
        public static DevicePlatform Platform { get; set; }

        /// <summary>
        /// Gets whether the device was warm-started: this machine never is.
        /// </summary>
        public static bool WarmStart
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The teach pendant unit.
    /// </summary>
    public static class TPU
    {
        /// <summary>
        /// Restarts the device: here the process ends.
        /// </summary>
        public static void Reset()
        {
            NetTrace.Write("[Dcl] TPU.Reset: the process ends\n");
            Environment.Exit(1);
        }
    }

    /// <summary>
    /// An error of the framework itself, with its reason.
    /// </summary>
    public class InternalException : Exception
    {
        /// <summary>
        /// Why the problem arose.
        /// </summary>
        public enum ProblemReason
        {
            TPU_SHOULD_RESTART,
            RUNNING_IN_SIMULATOR,
            TafMasterEventHandlerNull
        }

        /// <summary>
        /// Creates the exception with its reason.
        /// </summary>
        public InternalException(ProblemReason reason, string message)
            : base(message)
        {
            Reason = reason;
        }

        /// <summary>
        /// Gets the reason of the problem.
        /// </summary>
        public ProblemReason Reason { get; private set; }
    }

    /// <summary>
    /// An error that names the method and the sender where it arose.
    /// </summary>
    public class GeneralException : Exception
    {
        /// <summary>
        /// Creates the exception around the error that caused it.
        /// </summary>
        public GeneralException(Exception inner, string method, string sender, string message)
            : base(string.Format("{0} in {1}.{2}", message, sender, method), inner)
        {
        }
    }

    /// <summary>
    /// Traces exceptions and passes them on.
    /// </summary>
    public static class ExceptionHelp
    {
        /// <summary>
        /// Traces the exception and throws it on: an InternalException or GeneralException as it
        /// is, anything else wrapped in a GeneralException naming the sender and the method.
        /// </summary>
        public static void GenerateException(object sender, string method, Exception ex)
        {
            Trace("Exception", sender, method, ex, null);
            if (ex is InternalException || ex is GeneralException)
            {
                throw ex;
            }
            throw new GeneralException(ex, method, Convert.ToString(sender), ex.Message);
        }

        /// <summary>
        /// Traces an exception that is handled where it arose.
        /// </summary>
        public static void HandleException(object sender, string method, Exception ex)
        {
            Trace("Handled exception", sender, method, ex, null);
        }

        /// <summary>
        /// Traces a system exception that was handled.
        /// </summary>
        public static void TraceHandledSystemExceptions(object sender, string method, Exception ex)
        {
            Trace("Handled system exception", sender, method, ex, null);
        }

        /// <summary>
        /// Traces a system exception that nobody handled.
        /// </summary>
        public static void TraceUnhandledSystemExceptions(object sender, string method, Exception ex)
        {
            Trace("Unhandled system exception", sender, method, ex, null);
        }

        /// <summary>
        /// Traces a system exception that nobody handled, with a text of the caller's.
        /// </summary>
        public static void TraceUnhandledSystemExceptions(object sender, string method, Exception ex, string extra)
        {
            Trace("Unhandled system exception", sender, method, ex, extra);
        }

        /// <summary>
        /// Traces an exception that reached the framework's entry point.
        /// </summary>
        public static void TafException(string file, string method, Exception ex)
        {
            Trace("TAF exception", file, method, ex, null);
        }

        private static void Trace(string kind, object sender, string method, Exception ex, string extra)
        {
            NetTrace.Write("[Dcl] {0} in {1}.{2}: {3}{4}\n", kind, sender, method, ex.Message, extra == null ? string.Empty : " - " + extra);
        }
    }
}
