// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// The host program's application services as the library sees them. The host (the trading
    /// GUI, not part of this library) sets Commands; without a host it is null. Component requests
    /// are recorded for the host to read.
    /// </summary>
    public static class L2Application
    {
        private static readonly List<L2ComponentRequest> _componentRequests = new List<L2ComponentRequest>();

        /// <summary>The host's command dispatcher, or null when no host has set one.</summary>
        public static L2Commands Commands { get; set; }

        /// <summary>Components asked for so far, oldest first.</summary>
        public static IList<L2ComponentRequest> ComponentRequests
        {
            get
            {
                lock (_componentRequests)
                    return _componentRequests.ToArray();
            }
        }

        /// <summary>
        /// Asks the host to open a component of the given type, configured by an XML document.
        /// </summary>
        public static void CreateComponent(string componentType, string documentXml)
        {
            lock (_componentRequests)
                _componentRequests.Add(new L2ComponentRequest(componentType, documentXml, DateTime.Now));
        }
    }

    /// <summary>One CreateComponent call.</summary>
    public sealed class L2ComponentRequest
    {
        public L2ComponentRequest(string componentType, string documentXml, DateTime requested)
        {
            ComponentType = componentType;
            DocumentXml = documentXml;
            Requested = requested;
        }

        public string ComponentType { get; }

        public string DocumentXml { get; }

        public DateTime Requested { get; }
    }

    /// <summary>One Action call.</summary>
    public sealed class L2CommandRecord
    {
        public L2CommandRecord(string command, object argument, DateTime issued)
        {
            Command = command;
            Argument = argument;
            Issued = issued;
        }

        public string Command { get; }

        public object Argument { get; }

        public DateTime Issued { get; }
    }

    /// <summary>
    /// Named commands the library asks the host to carry out (open the audit, amend an order,
    /// ...). Each call is recorded, in order, for the host to carry out.
    /// </summary>
    public class L2Commands
    {
        private readonly List<L2CommandRecord> _issued = new List<L2CommandRecord>();

        public IList<L2CommandRecord> Issued
        {
            get
            {
                lock (_issued)
                    return _issued.ToArray();
            }
        }

        public void Action(string command, object argument)
        {
            lock (_issued)
                _issued.Add(new L2CommandRecord(command, argument, DateTime.Now));
        }
    }
}
