/*
 * Pairs one IInstrumentVersionRequest with its own InterestHandler on InstrumentData2 and sends it
 * on demand. CreateInstance is the only way to build one and supplies UserManager.Instance;
 * RequestData hands the handler and user name to the request object, and Dispose releases the
 * handler once.
 */
using System;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Handles downloading of instrument definitions from Market Express
	/// </summary>
	public class InstrumentDefinitionVersion_Requester : IDisposable
	{
		private readonly IUserManager _userManager;
		private IInstrumentVersionRequest _instrumentVersionRequest;
		private InterestHandler _instrumentData = new InterestHandler(InterestGroup.InstrumentData2);

		private  InstrumentDefinitionVersion_Requester	(IInstrumentVersionRequest instrumentVersionRequest, IUserManager userManager)
		{
			_userManager = userManager;
			_instrumentVersionRequest = instrumentVersionRequest;
		}

		~InstrumentDefinitionVersion_Requester()
		{
			Dispose(false);
		}

		public static InstrumentDefinitionVersion_Requester CreateInstance(IInstrumentVersionRequest instrumentVersionRequest)
		{
			return new InstrumentDefinitionVersion_Requester(instrumentVersionRequest, UserManager.Instance);
		}

		public void RequestData()
		{
			// Each call makes the request send again through the same handler.
			_instrumentVersionRequest.SendRequest(_instrumentData, _userManager.UserName);		
		}
		
		#region IDisposable Members
		
		private bool _disposed = false;

		/// <summary>
		/// The _disposed flag makes repeat calls, including the finalizer's, do nothing.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
				_instrumentData.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		#endregion
	}
}
