using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business
{
    public class InstrumentDefinitionRENVOLIOCoveredWarrants : InstrumentDefinitionRENVOLIO
    {
        public InstrumentDefinitionRENVOLIOCoveredWarrants(String strSymbol)
            : base(strSymbol)
        {
        }
        /// <summary>
        /// The RENVOLIO-specific fields are mapped first, then the base processing runs on the same
        /// message.
        /// </summary>
        public override IUpdate Process(Instrument message)
        {
            MapperProbuf.MapRENVOLIO(message, this);

            return base.Process(message);
        }

        /// <summary>
        /// Same order for FIX messages: map the RENVOLIO fields first, then run the base
        /// processing.
        /// </summary>
        public override IUpdate Process(FixMessage message)
        {
            FixMsgMapper.MapRENVOLIO(message, this);

            return base.Process(message);
        }
    }
}
