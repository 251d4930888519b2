using System;
using Autofac;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Process-wide holder of the logged-on user's UserDefinition. DoRequest has the logon
    /// requester deliver the host's logon messages; later user messages (field changes, log off)
    /// arrive on the UserData group. Every change is raised through UpdateEvent.
    /// </summary>
    public class UserDefinitionService : FixObjectCollectionUpdateService, IUserDefinitionService
    {
        private static readonly object _singletonPadlock = new object();
        private static volatile UserDefinitionService _instance;

        private readonly IFixMessageRequester _requester;
        private readonly InterestHandler _userData;

        /// <summary>
        /// Made by the container that DependencyLoader.Configure builds; the first one made is the
        /// shared Instance.
        /// </summary>
        public UserDefinitionService(IUserDefinition_ClassFactory factory, ILocalMessageUserDefinitionFixLogonRequester requester)
            : base(factory, requester)
        {
            _requester = requester;
            // The definition exists before logon, so readers see an empty user rather than null.
            AddItem(factory.CreateInstance(UserDefinition_ClassFactory.PrimaryKey, null));
            _userData = new InterestHandler(InterestGroup.UserData);
            _userData.UpdateEvent += OnUserData;

            lock (_singletonPadlock)
            {
                if (_instance == null)
                {
                    _instance = this;
                }
            }
        }

        /// <summary>
        /// The service the host resolved from the container, or, when it has not, one resolved
        /// the same way on first use.
        /// </summary>
        public static UserDefinitionService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_singletonPadlock)
                    {
                        if (_instance == null)
                        {
                            DependencyLoader.Configure().Resolve<UserDefinitionService>();
                        }
                    }
                }
                return _instance;
            }
        }

        public static void DisposeInstance()
        {
            lock (_singletonPadlock)
            {
                if (_instance != null)
                {
                    _instance.Dispose();
                    _instance = null;
                }
            }
        }

        public UserDefinition UserDefinition
        {
            get
            {
                IFixObject definition;
                lock (_fixObjects)
                {
                    _fixObjects.TryGetValue(UserDefinition_ClassFactory.PrimaryKey, out definition);
                }
                return definition as UserDefinition;
            }
        }

        public void DoRequest()
        {
            _requester.RequestData();
        }

        private void OnUserData(IL2Message message)
        {
            try
            {
                ProcessFixMessge(message as FixMessage);
            }
            catch (Exception ex)
            {
                Logger.LogError("UserDefinitionService - bad user message: " + message, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userData.UpdateEvent -= OnUserData;
                _userData.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
