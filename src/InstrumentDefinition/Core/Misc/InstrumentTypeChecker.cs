using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALRIRIX.Business.InstrumentDefinition.Core.Misc
{
    /// <summary>
    /// Reports which kinds of venue are present, based on alias matches among exchanges whose
    /// instruments can be viewed.
    /// </summary>
    public class InstrumentTypeChecker
    {
        /// <summary>
        /// Stored but not read by any code in this class.
        /// </summary>
        private bool _unitTest;

        public InstrumentTypeChecker(bool unitTest = false)
        {
            _unitTest = unitTest;
        }

        /// <summary>
        /// Checks to see if any of the exchanges in Exchange Segment has Futures as an alias
        /// </summary>
        /// <returns>true if it does false if it doenst</returns>
        public bool ContainsFutures()
        {
            return ContainsBase(new List<string>() { "FUTURE" });
        }

        /// <summary>
        /// Checks to see if any of the exchanges in Exchange Segment has Equitis as an alias
        /// </summary>
        /// <returns>true if it does false if it doenst</returns>
        public bool ContainsEquities()
        {
            // Any one of these aliases counts, so equities are reported if an exchange has only
            // the RSP alias, for example.
            return ContainsBase(new List<string>() { "INTERNATIONAL", "RSP", "SETS", "SETSqx" });
        }


        /// <summary>
        /// Checks to see if any of the exchanges in Exchange Segment has FOREX as an alias
        /// </summary>
        /// <returns>true if it does false if it doenst</returns>
        public bool ContainsFX()
        {
            return ContainsBase(new List<string>() { "FOREX" });
        }

        /// <summary>
        /// Checks to see if any of the exchanges in Exchange Segment has OTC as an alias
        /// </summary>
        /// <returns>true if it does false if it doenst</returns>
        public bool ContainsOTC()
        {
            return ContainsBase(new List<string>() { "OTC", "OTCBIN" });
        }

        /// <summary>
        /// Checks to see if any of the exchanges in Exchange Segment has RENVOLIO as an alias
        /// </summary>
        /// <returns>true if it does false if it doenst</returns>
        public bool ContainsRENVOLIO()
        {
            return ContainsBase(new List<string>() { "RENVOLIO" });
        }

        /// <summary>
        /// Checks to see if any of the exchanges in Exchange Segment has NoneExistingAllias as an alias
        /// </summary>
        /// <returns>true if it does false if it doenst</returns>
        public bool ContainsNoneExistingAllias()
        {
            return ContainsBase(new List<string>() { "NoneExistingAllias" });
        }

        private bool ContainsBase(List<string> aliases)
        {
            //Gets full exchangesegmentlist
            var SegmentExchanges = SegmentToExchangeLookup.Instance;

            return LookForAlliasInExch(SegmentExchanges, aliases);
        }

        /// <summary>
        /// Looks for these aliases in each exchange
        /// </summary>
        private bool LookForAlliasInExch(IDictionary<string, ExchangeDefinition> exchangesList, List<string> aliases)
        {

            // A missing lookup or alias list reads as "not present" and does not throw.
            if (exchangesList == null || aliases == null)
            {
                return false;
            }

            bool alliasFind = false;

            // Exchanges are checked in parallel. Stop only prevents new iterations from starting;
            // ones already running may still finish. The result flag is only ever set to true, so
            // concurrent writes agree.
            Parallel.ForEach(exchangesList, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, (exch, state) =>
            {
                if (exch.Value.CanViewInstruments)
                {
                    foreach (var key in aliases)
                    {
                        if (exch.Value.HasAlias(key))
                        {
                            state.Stop();
                            alliasFind = true;
                            return;
                        }
                    }
                }
            });

            return alliasFind;
        }
    }
}
