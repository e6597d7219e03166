/*
 * Loader for a core that runs as a separate process, which it drives only through text commands
 * over TCP. Construction parses "--name[=value]" arguments into Arguments. DoStart runs a fixed
 * chain: configuration, RemoteLogger, settings memento, command sender, then optional core launch
 * and a ping wait. SendCommand logs each exchange and rethrows failures. DoStop sends "shutdown"
 * and stops the logger and configuration. The component-listing, main-loop and UI-runner members
 * throw instead of working.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using ZALRIVO.CS.Core.Configuration;
using ZALRIVO.CS.Core.Interfaces.Configuration;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Loader;
using System.Runtime.CompilerServices;
using ILogger = ZALRIVO.CS.Core.Interfaces.Logger.ILogger;
using System.Diagnostics.CodeAnalysis;

namespace ElveRo.CALLAREL.ExternalCore.Loader {
    /// <summary>
    ///   Loader and component management for external(out-of-process) cores.
    ///   The core is started within a new process. All commands within the core are done
    ///   via a TCP connection.
    /// </summary>
	public class RemoteLoader :
		AComponent,
        ILoader,
        ILogSource,
        ILogger {
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const string ID = "ElveRo.CALLAREL.ExternalCore.RemoteLoader";
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const string NAME = "Remote Loader";
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const int PRIO = 0;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const bool START_BY_DEFAULT = true;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const bool DISABLABLE = false;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const string SHORT_LOG_NAME = "RLDR";

        /// <summary>
        /// Points at this object (whose Log discards everything) until DoStart swaps in a
        /// RemoteLogger, so Logger is usable from construction on.
        /// </summary>
        private ILogger logger;
        private IConfiguration config;
        private RemoteLoaderMemento settings;
        private CoreCommandSender coreCmdSender;

        private NameValueCollection arguments;
        public string ShortLogName {
            get {
                return SHORT_LOG_NAME;
            }
        }
        public LogMessageType DefaultEnabledLogMessageTypes {
            get {
                return LogMessageType.Components;
            }
        }
        public LogMessageType SendsLogMessageTypes {
            get {
                return LogMessageType.Components;
            }
        }

        /// <summary>
        /// Starts the RemoteLoader without any options.
        /// </summary>
        public RemoteLoader()
            : this(null) {
        }

        /// <summary>
        /// Create an external loader.
        /// </summary>
        /// <param name="args">
        /// Arguments of the form --name or --name=value.
        /// </param>
        public RemoteLoader(
            string[] args) :
            base(ID, NAME, PRIO, START_BY_DEFAULT, DISABLABLE) {
            // Logger returns this field, so log calls made before DoStart go to the no-op Log
            // below.
            this.logger = this;

            arguments = new NameValueCollection();
            if (args != null) {
                foreach (string arg in args) {
                    // Each argument must begin with "--". Anything else is passed to
                    // InvalidArgument, which prints it and calls Thread.Abort on the calling
                    // thread.
                    if (!arg.StartsWith("--")) {
                        InvalidArgument(arg);
                    }

                    string opt = arg.Substring(2); // Remove leading --
                    if (opt.Length == 0) {
                        InvalidArgument(arg);
                    }

                    // Only the first '=' splits, so "--a=b=c" gives key "a" and value "b=c".
                    // "--=x" is rejected, and "--flag" stores "flag" with an empty value.
                    int s = opt.IndexOf('=');

                    if (s == 0) {
                        InvalidArgument(arg);
                    }

                    if (s > 0) {
                        string val = opt.Substring(s + 1);
                        opt = opt.Substring(0, s);
                        // NameValueCollection.Add keeps repeated keys and collects their values
                        // under one name instead of replacing them.
                        arguments.Add(opt, val);
                    } else {
                        arguments.Add(opt, string.Empty);
                    }
                }
            }
        }

        private void InvalidArgument(string arg) {
            Console.WriteLine("Invalid argument: " + arg);
            Thread.CurrentThread.Abort();
        }

        protected override void DoStart(ILoader loader) {
            // The order matters: the configuration must run before the RemoteLogger and memento
            // read settings through it, the memento must exist before the sender is built from it,
            // and StartCore needs the sender.
            config = new Configuration();
            config.Start(this);
            // From here on Logger returns the RemoteLogger, so later messages, memento warnings
            // included, go out as UDP datagrams.
            logger = new ElveRo.CALLAREL.ExternalCore.RemoteLog.RemoteLogger();
            logger.Start(this);

            settings = new RemoteLoaderMemento(this, this);

            coreCmdSender = new CoreCommandSender(settings.CoreHost, settings.CommandPort, settings.CoreCommandTimeout);

            StartCore();
        }
        protected override void DoStop() {
            Logger.Log(this, LogMessageType.Info, "Shutting down the core");
            try {
                // A failed shutdown is only logged, so the logger and configuration below are
                // still stopped.
                SendCommand("shutdown");
            } catch {
                Logger.Log(this, LogMessageType.Error, "Sending shutdown command failed");
            }
            settings = null;

            try {
                // Errors are swallowed one by one so that a failing logger stop does not skip the
                // configuration stop.
                logger.Stop();
            } catch {
            }
            try {
                config.Stop();
            } catch {
            }

            logger = null;
            config = null;

        }

        // Dummy events
        public event ComponentStateChangedHandler ComponentStarted;
        public event ComponentStateChangedHandler StoppingComponent;
        public event ComponentStateChangedHandler ComponentStopped;
        public event StartedUpHandler StartedUp;

        public ILogger Logger {
            get { return logger; }
        }
        public IConfiguration Configuration {
            get { return config; }
        }

        public NameValueCollection Arguments {
            get { return arguments; }
        }
        public IComponent[] GetRunningComponents() {
            throw new NotSupportedException("GetRunningCompontents is not supported by Remote loader");
        }

        public IComponent GetComponentByInterface(Type type) {
            throw new NotSupportedException("GetCompontentsByInterface is not supported by Remote loader");
        }

        public void Shutdown() {
            Stop();
        }
        public void MainLoop() {
            throw new NotSupportedException("MainLoop is not supported by Remote loader");
        }

        // Dummy Logger functions
        public void Log(ILogSource src, LogMessageType type, string fmtMsg, params object[] objects) {
        }
        public string[] GetLatestLogMessages(int lines, bool reverse) {
            return new string[0];
        }

        /// <summary>
        ///   Start the component. Will only help to stop/start a component
        ///   after it was stopped due to external action.
        /// </summary>
        public new void Start() {
            // Passes this object as the loader, the same role it fills in DoStart.
            Start(this);
        }

        public string SendCommand(string cmd) {
            Logger.Log(this, LogMessageType.Network, "Sending command '{0}' to core.", cmd);
            try {
                string resp = coreCmdSender.Send(cmd);
                Logger.Log(this, LogMessageType.Network, "Got response '{0}' from core.", resp);
                return resp;
            } catch (Exception e) {

                Logger.Log(this, LogMessageType.Network | LogMessageType.Error, "SendCommand failed: " + e.Message);
                // Rethrows after logging. StartCore's ping loop catches this and retries, while
                // other callers get the exception.
                throw e;
            }
        }

        private void StartCore() {
            // When StartCore is false no process is launched, and the ping loop below only waits
            // for a core that is already reachable.
            if (settings.StartCore) {

                try {
                    Logger.Log(this, LogMessageType.Info, "Starting core '{0}' with args '{1}'", settings.CorePath, settings.CoreArgs);
                    // The process handle is released right away and the loader does not track the
                    // process. A launch failure is only a warning, and the ping loop still decides
                    // success.
                    Process.Start(settings.CorePath, settings.CoreArgs)?.Dispose();
                } catch (Exception e) {
                    Logger.Log(this, LogMessageType.Warning, "Could not start CALLAREL core: " + e.Message);
                }
            }
            Logger.Log(this, LogMessageType.Info, "Wait till server is ready and responds with pong on ping");
            DateTime startPing = DateTime.Now;
            bool pingSuccess = false;

            // Each ping is a full Send bounded by CoreCommandTimeout, so the wait can overrun the
            // startup timeout by up to one Send. With the defaults, a ping starting at 19,900 ms
            // may run until about 22,900 ms.
            do {
                try {
                    string resp = SendCommand("ping");
                    // The reply must be exactly "pong" once Send has stripped the terminator; any
                    // other reply counts as not ready.
                    if (resp == "pong") {
                        pingSuccess = true;
                        break;
                    }
                } catch {
                }
                Thread.Sleep(100);

            } while ((DateTime.Now - startPing).TotalMilliseconds < settings.CoreStartUpTimeout);
            if (!pingSuccess) {
                string mes = string.Format("Core did not response withing {0}ms giving up.", settings.CoreStartUpTimeout);
                Logger.Log(this, LogMessageType.Fatal, mes);
                // Throwing here makes DoStart fail, so a loader whose core never answered does not
                // finish starting.
                throw new Exception(mes);
            }
            Logger.Log(this, LogMessageType.Info, "Core is up and running");
        }

        public ITaskRunner GetUIContextRunner() {
            throw new InvalidOperationException("Remote Loader has no UI context.");
        }
    }
}
