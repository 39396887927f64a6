/*
 * Runs a vault operation in fixed steps. Execute stores the parameters, starts a fresh message log
 * and fails early when a connection is required but missing; otherwise it calls Prepare and, only
 * if that succeeds, Run. Subclasses supply Run and may override Prepare, RequireConnection and
 * Name. They reach the vault client and the CAD application through Session, which must be filled
 * before any workflow runs. Result converts to true only for success, which is how Execute decides
 * whether to go on, and the collected log goes to the handler at the end whatever the outcome.
 */
using System;
using System.Collections.Generic;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;

namespace Autodesk.DataManagement.Addin.Framework.Currency
{
    /// <summary>
    /// Base of all workflows: checks the connection, prepares, runs and reports the log.
    /// </summary>
    public abstract class Workflow
    {
        /// <summary>
        /// Whether the workflow needs a connection to the vault.
        /// </summary>
        public virtual bool RequireConnection
        {
            get
            {
                // Subclasses return false to run without a vault connection.
                return true;
            }
        }

        /// <summary>
        /// Name of the workflow.
        /// </summary>
        public virtual string Name
        {
            get
            {
                // The runtime type's name, so a subclass named CheckIn reports "CheckIn" without
                // overriding.
                return GetType().Name;
            }
        }

        public IDataProvider DataProvider { get; set; }
        public IHandler MessageHandler { get; set; }
        public bool Interactive { get; set; }

        protected ExecutionParam Param { get; private set; }
        protected ILog MessageLog { get; private set; }

        protected IDataController DataController
        {
            get
            {
                // Read from Session at each access, so replacing Session.DataController affects
                // the next call of a running workflow too.
                return Session.DataController;
            }
        }

        protected IAppConnector AppConnector
        {
            get
            {
                return Session.AppConnector;
            }
        }

        /// <summary>
        /// Executes the workflow.
        /// </summary>
        /// <param name="param">Execution parameters; null to use the workflow's properties.</param>
        /// <returns>Result object</returns>
        public Result Execute(ExecutionParam param)
        {
            // A given param overwrites Interactive and DataProvider, so a later Execute(null)
            // reuses them; with null, a param is built from the current properties instead.
            if (param != null)
            {
                Interactive = param.Interactive;
                DataProvider = param.DataProvider;
            }
            Param = param ?? new ExecutionParam { Interactive = Interactive, DataProvider = DataProvider };
            // Kept in its concrete type because WriteTo is not part of ILog; each Execute starts
            // with an empty log.
            MessageLog log = new MessageLog();
            MessageLog = log;

            Result result;
            // Reading IsConnected needs Session.DataController to be set, and nothing here catches
            // what it throws. A missing connection returns a failure without calling Prepare or
            // Run, and with an empty log the handler gets nothing, so the error reaches the caller
            // only through the result.
            if (RequireConnection && !DataController.IsConnected)
            {
                result = new Result(ExitCode.COMMANDFAILURE, new Error("Not logged in to the vault."));
            }
            else
            {
                result = Prepare();
                // Only ExitCode.Success goes on to Run; any other code from Prepare, such as
                // Unnecessary, is returned as it is.
                if (result)
                {
                    // Only exceptions from Run become a failed Result; ones thrown by Prepare go
                    // to the caller.
                    try
                    {
                        result = Run();
                    }
                    catch (Exception ex)
                    {
                        result = new Result(ex);
                    }
                }
            }

            // Without a handler, the messages collected during the run are dropped.
            if (MessageHandler != null)
            {
                log.WriteTo(MessageHandler);
            }
            return result;
        }

        protected virtual Result Prepare()
        {
            return new Result(true);
        }

        protected abstract Result Run();
    }

    /// <summary>
    /// What the host hands to the add-in when it loads it.
    /// </summary>
    public static class Session
    {
        public static IDataController DataController { get; set; }
        public static IAppConnector AppConnector { get; set; }
    }

    public enum ExitCode
    {
        Success,
        /// <summary>
        /// An alias with the same value as Success, so comparing against either name matches.
        /// </summary>
        SUCCESS = Success,
        Unnecessary,
        InvalidAdaptor,
        COMMANDFAILURE
    }

    /// <summary>
    /// Outcome of a workflow or of a vault operation.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// true maps to Success and false to COMMANDFAILURE, both with no message.
        /// </summary>
        public Result(bool success)
            : this(success ? ExitCode.Success : ExitCode.COMMANDFAILURE)
        {
        }

        public Result(ExitCode exitCode, Message message = null, Exception exception = null)
        {
            ExitCode = exitCode;
            Message = message;
            Exception = exception;
        }

        /// <summary>
        /// Keeps the exception and shows its Message text as an Error.
        /// </summary>
        public Result(Exception exception)
            : this(ExitCode.COMMANDFAILURE, new Error(exception), exception)
        {
        }

        public ExitCode ExitCode { get; private set; }
        public Message Message { get; private set; }
        public Exception Exception { get; set; }
        public IList<IFileStatus> ProcessedFiles { get; set; }

        /// <summary>
        /// A null result and every code other than Success, including Unnecessary and
        /// InvalidAdaptor, convert to false.
        /// </summary>
        public static implicit operator bool(Result result)
        {
            return result != null && result.ExitCode == ExitCode.Success;
        }
    }

    public class ExecutionParam
    {
        public bool Interactive { get; set; }
        public IDataProvider DataProvider { get; set; }
    }

    /// <summary>
    /// Answers that the host's dialogs would give to a workflow.
    /// </summary>
    public interface IDataProvider
    {
    }

    /// <summary>
    /// An empty base that the host's answer classes derive from while adding the provider
    /// interfaces they answer.
    /// </summary>
    public class DataProviderAdaptor : IDataProvider
    {
    }
}
