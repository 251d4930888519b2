// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.Configuration;

namespace CALRIRIX.GeneralFunctionLibrary.InstrumentDatabase
{
    /// <summary>
    /// The local instrument store's settings.
    /// </summary>
    public interface IInstrumentDatabase
    {
        /// <summary>
        /// Name of the environment (for example UAT or PROD) whose data this machine keeps; local
        /// files are kept apart per environment. Empty when none is configured.
        /// </summary>
        string Environment { get; set; }
    }

    /// <summary>
    /// The process-wide instrument store settings; the environment is read from the application
    /// settings key "Environment" unless the host sets it.
    /// </summary>
    public sealed class InstrumentDatabase : IInstrumentDatabase
    {
        private static readonly InstrumentDatabase _instance = new InstrumentDatabase();
        private string _environment;

        private InstrumentDatabase()
        {
            _environment = (ConfigurationManager.AppSettings["Environment"] ?? string.Empty).Trim();
        }

        public static IInstrumentDatabase Instance
        {
            get { return _instance; }
        }

        public string Environment
        {
            get { return _environment; }
            set { _environment = value; }
        }
    }
}
