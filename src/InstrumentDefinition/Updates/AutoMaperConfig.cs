using System;
using AutoMapper;

namespace CALRIRIX.Business.InstrumentDefinition.Updates
{
    /// <summary>
    /// Class to configure AutoMapper.
    /// </summary>
    public class AutoMaperConfig : Profile, IDisposable
    {
        #region Private variables
        private MapperConfiguration _MyMapperConfig;
        #endregion
        #region Constructors
        /// <summary>
        /// Basic constructor which configures configure the AutoMapper.
        /// </summary>
        public AutoMaperConfig()
        {
            // Maps the type onto itself so one instance can be copied onto another field by field.
            // MapOnlyIfChanged restricts copying to members whose values differ.
            MyMapperConfig = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<InstrumentDefinitionClass, InstrumentDefinitionClass>().MapOnlyIfChanged();
            });
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Property <see cref="MapperConfiguration"/>  for auto mapper.
        /// </summary>
        public MapperConfiguration MyMapperConfig
        {
            get { return _MyMapperConfig; }
            set { _MyMapperConfig = value; }
        }
        /// <summary>
        /// Destructor.
        /// </summary>
        public void Dispose()
        {
            // Mappers already built from this configuration hold their own reference to it, so
            // clearing the field does not affect them.
            _MyMapperConfig = null;
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
