/*
 * Reads instrument identity and update kind from FIX messages by decoding them into a protobuf
 * InstrumentUpdate through FixTagToProtobuf. Every getter and check follows the same pattern: use
 * the stored update if there is one, otherwise decode the given message and store the result. The
 * stored update is never cleared. After the first successful decode, every later call on the same
 * factory answers from that update, whatever message it receives. While decoding keeps failing,
 * each call decodes again.
 */
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentDefinition.Updates.NFRsModelUpdates
{
    /// <summary>
    /// Implementation of <see cref="InstrumentDefinition_FactoryBase{T}"/> where T is
    /// <see cref="FixMessage"/>.
    /// </summary>
    public class InstrumentDefinition_UpdateFactory: InstrumentDefinition_FactoryBase<FixMessage>
    {
        #region Private variables
        /// <summary>
        /// Null until a message decodes successfully. It is assigned by each of the three string
        /// getters and by CheckInstrumetUpdateType.
        /// </summary>
        private InstrumentUpdate _instrumentUpdate;
        #endregion
        #region Public properties
        /// <summary>
        /// Property for accessing instrument update.
        /// </summary>
        public InstrumentUpdate InstrumentUpdate => _instrumentUpdate;
        #endregion
        
        #region Constructor
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public InstrumentDefinition_UpdateFactory()
        {
        }
        /// <summary>
        /// Second constructor.
        /// </summary>
        /// <param name="exchangeDefinitionService">Variable <see cref="IExchangeDefinitionService"/>.</param>
        /// <param name="sorLookup">Only one property from that interface. Variable defines, if an security is tradable.</param>
        public InstrumentDefinition_UpdateFactory(IExchangeDefinitionService exchangeDefinitionService, ISorLookup sorLookup, ISegmentLookup segmentLookup) 
            : base(exchangeDefinitionService, sorLookup, segmentLookup)
        {
        }
        #endregion

        /// <summary>
        /// <see cref="InstrumentDefinition_FactoryBase{T}"/>.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override string GetExchangeSymbol(FixMessage message)
        {
            if (InstrumentUpdate != null)
                return InstrumentUpdate.Instrument.SymbolSfx;
            
            FixTagToProtobuf fixTagToProtobuf = new FixTagToProtobuf();
            // A failed decode leaves the field null, so the next call on this factory tries to
            // decode again.
            _instrumentUpdate = fixTagToProtobuf.ConvertFixTagMsg(message);
            if(InstrumentUpdate != null)
            {
                return InstrumentUpdate.Instrument.SymbolSfx;
            }
            // An empty string, not null, tells the caller that the message did not decode.
            return string.Empty;
        }
        /// <summary>
        /// <see cref="InstrumentDefinition_FactoryBase{T}"/>.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override string GetInstrumentType(FixMessage message)
        {
            if (InstrumentUpdate != null)
                return InstrumentUpdate.Instrument.InstrumentType;

            FixTagToProtobuf fixTagToProtobuf = new FixTagToProtobuf();
            _instrumentUpdate = fixTagToProtobuf.ConvertFixTagMsg(message);
            if (InstrumentUpdate != null)
            {
                return InstrumentUpdate.Instrument.InstrumentType;
            }
            return string.Empty;
        }
        /// <summary>
        /// <see cref="InstrumentDefinition_FactoryBase{T}"/>.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override string GetPrimaryKey(FixMessage message)
        {
            // The primary key is the Value of the instrument identifier, the same value that
            // NonFixTagInstrumentUpdate.Merge compares when it matches updates.
            if (InstrumentUpdate != null)
                return InstrumentUpdate.Instrument.Identifier.Value;

            FixTagToProtobuf fixTagToProtobuf = new FixTagToProtobuf();
            _instrumentUpdate = fixTagToProtobuf.ConvertFixTagMsg(message);
            if (InstrumentUpdate != null)
            {
                return InstrumentUpdate.Instrument.Identifier.Value;
            }
            return string.Empty;
        }
        /// <summary>
        /// <see cref="InstrumentDefinition_FactoryBase{T}"/>.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool IsInstrumentActive(FixMessage msg)
        {
            // Active means any update type except Assignment. For example, a Cancel update gives
            // true and an Assignment gives false. A message that does not decode makes the check
            // return false, so this method returns true.
            return !CheckInstrumetUpdateType(msg, InstrumentUpdate.InstrumentUpdateType.Assignment);
        }
        /// <summary>
        /// <see cref="InstrumentDefinition_FactoryBase{T}"/>.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override bool IsInstrumentRemove(FixMessage message)
        {
            // Only a Cancel update counts as a removal. A message that does not decode gives
            // false.
            return CheckInstrumetUpdateType(message, InstrumentUpdate.InstrumentUpdateType.Cancel);
        }
        /// <summary>
        /// <see cref="InstrumentDefinition_FactoryBase{T}"/>. As for protobuf instruments, updates
        /// decoded to an <see cref="InstrumentUpdate"/> are not validated here.
        /// </summary>
        public override bool ValidateUpdateMessage(FixMessage Message, IInstrumentHandler obj)
        {
            // Always throws, so no caller can use this factory to validate an update message.
            throw new System.NotSupportedException();
        }
        #region Private methods
        /// <summary>
        /// Compares the stored update's UpdateType with the wanted type, decoding and storing the
        /// message first if nothing is stored yet. Returns false when decoding fails.
        /// </summary>
        private bool CheckInstrumetUpdateType(FixMessage message, InstrumentUpdate.InstrumentUpdateType type)
        {
            if (InstrumentUpdate != null)
                return InstrumentUpdate.UpdateType == type;

            FixTagToProtobuf fixTagToProtobuf = new FixTagToProtobuf();
            _instrumentUpdate = fixTagToProtobuf.ConvertFixTagMsg(message);
            if (InstrumentUpdate != null)
            {
                return InstrumentUpdate.UpdateType == type;
            }
            return false;
        }
        #endregion
    }
}
