/*
 * Defines an LSE equity that adds LSE-specific string fields to the equity definition. Protobuf
 * and FIX messages are mapped by LSE mappers before equity processing. A RIC code tag, given
 * either as a FixTag or as its name, stores RICCode, records the update and sets
 * _generateHybridRequired. The hybrid symbol is generated from RICCode, while the hybrid suffix is
 * either the plain symbol suffix or "L.ALL", depending on Hybrid and SOR_Value.
 */
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Protobuf.Models;
using CALRIRIX.GeneralFunctionLibrary;
namespace CALRIRIX.Business

{
    public class InstrumentDefinitionLSE : InstrumentDefinitionEquity
    {


        public string CrestOrResidual { get => _crestOrResidual; set => _crestOrResidual = value; }
        public string SectorCode { get => _sectorCode; set => _sectorCode = value; }
        public string PTS { get => _PTS; set => _PTS = value; }
        public string MinOrderReserveSize { get => _MinOrderReserveSize; set => _MinOrderReserveSize = value; }

        private string _crestOrResidual;
        private string _sectorCode;
        private string _PTS;
        private string _MinOrderReserveSize;

        /// <summary>
        /// ADT is just PTS read again, so HasADT always matches HasPTS.
        /// </summary>
        public string ADT => PTS;

        public bool HasPTS
        {
            get
            {
                if (PTS == null)
                    return false;
                return PTS.Length > 0;
            }
        }

        public bool HasADT
        {
            get
            {
                if (ADT == null)
                    return false;
                return ADT.Length > 0;
            }
        }

        /// <summary>
        /// Protected, so construction happens through a derived type or another member of this
        /// class.
        /// </summary>
        protected InstrumentDefinitionLSE(string strSymbol)
            : base(strSymbol)
        {
        }

        public override IUpdate Process(Instrument message)
        {
            MapperProbuf.MapLSE(message, this);
            return base.Process(message);
        }

        public override IUpdate Process(FixMessage message)
        {
            FixMsgMapper.MapLSE(message, this);
            return base.Process(message);
        }

        protected override bool ProcessTag(FixTag tag, string strValue)
        {

            switch (tag)
            {
                case FixTag.L2_RICCode:
                    // The flag is set before SetField, so it is raised even when SetField returns
                    // false.
                    _generateHybridRequired = true;
                    if (SetField(tag, strValue))
                    {
                        RICCode = strValue;
                        _update.Add(tag);
                    }
                    break;
                default:
                    return base.ProcessTag(tag, strValue);
            }

            return true;
        }

        protected override bool ProcessTag(string tag, string strValue)
        {

            switch (tag)
            {
                case "L2_RICCode":
                    _generateHybridRequired = true;
                    if (SetField(FixTag.L2_RICCode, strValue))
                    {
                        RICCode = strValue;
                        _update.Add(FixTag.L2_RICCode);
                    }
                    break;
                default:
                    return base.ProcessTag(tag, strValue);
            }

            return true;
        }



        protected override void GenerateHybridSymbol()
        {
            GenerateHybridSymbol(RICCode);
        }

        protected override void GenerateHybridSymbolSfx()
        {
            // Example: with Hybrid false and a non-empty SOR_Value the suffix is "L.ALL"; if
            // either condition fails, SymbolSfx is copied.
            if (Hybrid || string.IsNullOrEmpty(SOR_Value))
            {
                _HybridSymbolSfx = SymbolSfx;
            }
            else _HybridSymbolSfx = "L.ALL";
        }

        /// <summary>
        /// Returns a constant 40 for every LSE instrument, whatever its fields hold.
        /// </summary>
        public override decimal GetEmsPercentage()
        {
            return 40;
        }
    }
}
