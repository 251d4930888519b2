using AutoMapper;
using CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.InstrumentDefinition.Updates
{
    /// <summary>
    /// Base class for all Fix updates
    /// </summary>
    public class NonFixTagInstrumentUpdate : IInstrumentUpdate, IUpdate
    {
        /// <summary>
        /// One mapper is shared by all instances and built once from the self-map configuration.
        /// Members that already match are skipped during a merge.
        /// </summary>
        private static readonly IMapper _mapper = new Mapper(new AutoMaperConfig().MyMapperConfig);

        private bool _bDeleted;

        private InstrumentDefinitionClass _instrument;

        /// <summary>
        /// The only one constructor.
        /// </summary>
        /// <param name="instrument"></param>
        public NonFixTagInstrumentUpdate(InstrumentDefinitionClass instrument)
        {
            _instrument = instrument;
        }

        /// <summary> Indicates whether object is already deleted (e.g. the last Instrument cancelation
        /// update was received)
        /// If true we will not accept any new updates
        /// </summary>
        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }

        /// <summary>
        /// Property for accessing Insrtument.
        /// </summary>
        public InstrumentDefinitionClass Instrument
        {
            get { return _instrument; }
        }

        /// <summary>
        /// <see cref="IUpdate.Clear"/>.
        /// </summary>
        public void Clear()
        {
            _bDeleted = false;
        }

        /// <summary>
        /// <see cref="IUpdate.Clone"/>.
        /// </summary>
        /// <returns></returns>
        public IUpdate Clone()
        {
            // Merging this instance into a fresh one carries the Deleted flag across. Both end up
            // referring to the same instrument object.
            NonFixTagInstrumentUpdate ret = new NonFixTagInstrumentUpdate(_instrument);
            ret.Merge(this);
            return ret;
        }

        /// <summary>
        /// <see cref="IUpdate.FinalObject"/>.
        /// </summary>
        /// <returns></returns>
        public bool FinalObject()
        {
            return _bDeleted;
        }

        /// <summary>
        /// <see cref="IUpdate.MakeFinalObject"/>.
        /// </summary>
        public void MakeFinalObject()
        {
            _bDeleted = true;
        }

        /// <summary>
        /// <see cref="IUpdate.Merge"/>.
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        public bool Merge(IUpdate update)
        {
            // Once final, this instance accepts no further updates. Updates of a different type
            // are rejected as well.
            if (FinalObject() || (update.TypeID() != TypeID()))
                return false;

            NonFixTagInstrumentUpdate nonFixUpdate = update as NonFixTagInstrumentUpdate;
            // Only updates for the same instrument identifier are merged. Both instruments must
            // have Identifier and its Value set.
            if (nonFixUpdate == null ||
                !nonFixUpdate.Instrument.Identifier.Value.Equals(Instrument.Identifier.Value))
                return false;

            // The incoming update's values are copied onto this update's instrument, which Map
            // returns as the destination.
            _instrument = _mapper.Map<InstrumentDefinitionClass, InstrumentDefinitionClass>(nonFixUpdate.Instrument, Instrument);

            // Returns true only when the merged update was final. A plain successful merge still
            // returns false.
            if (nonFixUpdate.FinalObject())
            {
                MakeFinalObject();
                return true;
            }

            return false;
        }

        /// <summary>
        /// <see cref="IUpdate.SupportFinalObject"/>.
        /// </summary>
        /// <returns></returns>
        public bool SupportFinalObject()
        {
            return true;
        }

        /// <summary>
        /// <see cref="IUpdate.TypeID"/>.
        /// </summary>
        /// <returns></returns>
        public UpdateType TypeID()
        {
            return UpdateType.InstrumentDefinitionUpdate;
        }
    }
}
