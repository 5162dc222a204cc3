using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.Stubs;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    /// <summary>
    /// The business layer between the devices and the CAD: the commands that the services call run
    /// on the CAD's tables, one at a time.
    /// </summary>
    public class MobileInteroperabilityController
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CadSystem cad;

        private TimeSpan waitTimeout;

        private MobileInteroperabilityController()
        {
            CommonCommands = new CommonCommands(this);
            CredentialsCommands = new CredentialsCommands(this);
            UnitsCommands = new UnitsCommands(this);
            EventsCommands = new EventsCommands(this);
            FormHandlerCommands = new FormHandlerCommands(this);
            InquiryCommands = new InquiryCommands(this);
            CADCache = new CADCache();
        }

        public static MobileInteroperabilityController Instance { get; } = new MobileInteroperabilityController();

        public CommonCommands CommonCommands { get; }

        public CredentialsCommands CredentialsCommands { get; }

        public UnitsCommands UnitsCommands { get; }

        public EventsCommands EventsCommands { get; }

        public FormHandlerCommands FormHandlerCommands { get; }

        public InquiryCommands InquiryCommands { get; }

        /// <summary>
        /// The updates queued for each unit.
        /// </summary>
        public CADCache CADCache { get; }

        /// <summary>
        /// Where the events' attachments are stored, one folder an event.
        /// </summary>
        public string EventAttachmentPath { get; private set; }

        public void Start(TimeSpan waitTimeout, string eventAttachmentPath)
        {
            this.waitTimeout = waitTimeout;
            EventAttachmentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, eventAttachmentPath);
            cad = CadSystem.Connect(Path.Combine(HttpRuntime.BinDirectory, "cad-seed.json"));
            logger.InfoFormat("Connected to the CAD - wait timeout: {0}", waitTimeout);
        }

        public void Stop()
        {
            cad = null;
            logger.Info("Disconnected from the CAD");
        }

        /// <summary>
        /// Runs a command on the CAD, waiting at most the wait timeout for the commands before it.
        /// </summary>
        internal T Execute<T>(Func<CadSystem, T> command)
        {
            var connection = cad ?? throw new InvalidOperationException("CAD not connected");
            if (!Monitor.TryEnter(connection, waitTimeout))
            {
                throw new TimeoutException("O CAD não respondeu a tempo");
            }
            try
            {
                return command(connection);
            }
            finally
            {
                Monitor.Exit(connection);
            }
        }

        internal void Execute(Action<CadSystem> command)
        {
            Execute<object>(connection =>
            {
                command(connection);
                return null;
            });
        }
    }
}
