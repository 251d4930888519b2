/*
 * Adapts the instrument-definition factory base to FIX messages. It reads the symbol, suffix,
 * version, deletion flag and a leg-side tag from each message. Instances are built through the
 * static GetFactory, which passes the exchange, SOR and segment lookups on to the base
 * constructor. ValidateUpdateMessage decides whether an incoming update may replace a stored
 * instrument and logs the reason when it may not. IsInstrumentRemove is the exact inverse of
 * IsInstrumentActive.
 */
namespace CALRIRIX.Business
{
    using System;
    using CALRIRIX.Business.InstrumentDefinition;
    using eLib = CALRIRIX.GeneralFunctionLibrary.Logger.Logger;
    using fltag = CALRIRIX.GeneralFunctionLibrary.Fix.FixTag;
    using CALRIRIX.Business.InstrumentDefinition.Interfaces;
    using CALRIRIX.Business.SORLookupService;
    using L2Msg = CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage;

    public class InstrumentDefinition_MsgFactory : InstrumentDefinition_FactoryBase<L2Msg>
    {
        public InstrumentDefinition_MsgFactory() { }

        public static IInstrumentFactory<L2Msg> GetFactory(IExchangeDefinitionService exchangeDefinitionService, ISorLookup sorLookup, ISegmentLookup segmentLookup)
        {
            return new InstrumentDefinition_MsgFactory(exchangeDefinitionService, sorLookup, segmentLookup);
        }

        private InstrumentDefinition_MsgFactory(IExchangeDefinitionService exchangeDefinitionService, ISorLookup sorLookup, ISegmentLookup segmentLookup)
            : base(exchangeDefinitionService, sorLookup, segmentLookup)
        { }

        /// <summary>
        /// The finalizer runs the inherited Dispose when the garbage collector reclaims an
        /// instance.
        /// </summary>
        ~InstrumentDefinition_MsgFactory()
        {
            Dispose();
        }

        /// <summary>
        /// The SYMBOL tag serves as the primary key, and null is returned when the tag is absent.
        /// </summary>
        public override string GetPrimaryKey(L2Msg message)
        {
            if (message.Exists(fltag.SYMBOL))
                return message.Get(fltag.SYMBOL);

            return null;
        }

        /// <summary>
        /// The exchange symbol comes from the SYMBOLSFX tag, and null is returned when that tag is
        /// absent.
        /// </summary>
        public override string GetExchangeSymbol(L2Msg message)
        {
            if (message.Exists(fltag.SYMBOLSFX))
                return message.Get(fltag.SYMBOLSFX);

            return null;
        }

        /// <summary>
        /// The method returns false after logging when the handler or message is null or the
        /// handler is not an InstrumentDefinitionClass. Otherwise the outcome depends on the
        /// version check and then on whether the update is a deletion.
        /// </summary>
        public override bool ValidateUpdateMessage(L2Msg Message, IInstrumentHandler obj)
        {
            if (obj == null)
            {
                eLib.LogError("ValidateUpdateMessage Failed because - IFixObject was null");
                return false;
            }
            if (Message == null)
            {
                eLib.LogError("ValidateUpdateMessage Failed because - FixMessage was null");
                return false;
            }

            InstrumentDefinitionClass objIns = obj as InstrumentDefinitionClass;
            if (objIns == null)
            {
                eLib.LogError("ValidateUpdateMessage Failed because - InstrumentDefinition was null");
                return false;
            }

            System.Boolean bError = false;
            System.String sError = String.Empty;
            System.String sVersion = "";
            System.String sSymbol = "";
            System.String sSymbolSfx = "";

            Message.TryGet(fltag.SYMBOL, out sSymbol);
            Message.TryGet(fltag.SYMBOLSFX, out sSymbolSfx);
            Message.TryGet(fltag.TAG_10404_NETWORK_MSG_VERSION, out sVersion);

            // An equal version counts as stale. With a stored nVersion of 5, an update carrying 5
            // is rejected and one carrying 6 passes. A missing or empty version is always an
            // error.
            if (!String.IsNullOrEmpty(sVersion))
            {
                System.Int64 nTmp;
                if (Int64.TryParse(sVersion, out nTmp))
                {
                    if (nTmp <= objIns.nVersion)
                    {
                        sError = String.Format("The version number in the update ({0}) is earlier or the same as the existing instrument ({1})", nTmp.ToString(), objIns.nVersion.ToString());
                        bError = true;
                    }
                }
            }
            else
            {
                sError = "No version number was present in the update";
                bError = true;
            }

            System.String sStatus = String.Empty;
            Message.TryGet(fltag.TAG_20037_INSTRUMENT_DELETED, out sStatus);

            // An update that is not a deletion needs only a valid version. The test is an exact
            // match on "Y", while IsInstrumentActive ignores case.
            if (!bError && "Y" != sStatus)
                return true;

            // A deletion is accepted only when both the symbol and the suffix equal the stored
            // instrument's values.
            if (!bError && objIns.Symbol == sSymbol && objIns.SymbolSfx == sSymbolSfx)
                return true;

            // Mismatch texts are appended to any version error, joined by " and ". An example is
            // "...earlier or the same... and the Symbols do not match (ABC,ABD)".
            if (objIns.Symbol != sSymbol)
            {
                sError = String.Format(
                    "{0}{1}{2} ({3},{4})",
                    sError,
                    String.IsNullOrEmpty(sError) ? "" : " and ",
                    "the Symbols do not match",
                    objIns.Symbol,
                    sSymbol
                    );

                bError = true;
            }

            if (objIns.SymbolSfx != sSymbolSfx)
            {
                sError = String.Format(
                    "{0}{1}{2} ({3},{4})",
                    sError,
                    String.IsNullOrEmpty(sError) ? "" : " and ",
                    "the SymbolSfx do not match",
                    objIns.SymbolSfx,
                    sSymbolSfx
                    );

                bError = true;
            }

            // The log line is prefixed with "Instrument=<symbol> " only when the stored symbol is
            // non-empty.
            sError = String.Format("ValidateUpdateMessage Failed - {0}{1}",
                !String.IsNullOrEmpty(objIns.Symbol) ? String.Format("Instrument={0} ", objIns.Symbol) : "",
                sError);

            eLib.LogError(sError);

            return false;
        }

        /// <summary>
        /// A message is inactive only when the deletion tag is present and equals "Y" in any case.
        /// A missing tag counts as active.
        /// </summary>
        public override bool IsInstrumentActive(L2Msg msg)
        {
            System.String sStatus;
            if (msg.TryGet(fltag.TAG_20037_INSTRUMENT_DELETED, out sStatus))
            {
                if ("Y" == sStatus.ToUpper()) return false;
            }

            return true;
        }

        /// <summary>
        /// The leg-side tag value is returned as the instrument type without any parsing.
        /// </summary>
        public override string GetInstrumentType(L2Msg message)
        {
            string s;
            message.TryGet(fltag.TAG_20203_INSTRUMENTLEGSIDE_17, out s);
            return s;
        }

        public override bool IsInstrumentRemove(L2Msg message)
        {
            return !IsInstrumentActive(message);
        }
    }
}
