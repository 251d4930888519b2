/*
 * Describes the exchange catalogue: lookups by ID, display name, alias or segment ID, a
 * permissioned subset, deleted exchange IDs, and download-complete state with its event.
 * ProcessFixMessge turns a FIX message into an IUpdate, and UpdateEvent publishes IUpdate values.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	public interface IExchangeDefinitionService
	{
		event SingleParamDelegate<IUpdate> UpdateEvent;
		void FinalUpdate(IUpdate update);
		IExchangeDefinition GetExchange(string strExchangeID);
		ExchangeDefinitionCollection GetExchanges();
		ExchangeDefinitionCollection GetPermissionedExchanges();
		/// <summary>
		/// Returns a collection; AccountDetailsService checks its Count and falls back to
		/// GetExchangeBySegmentID when it is empty.
		/// </summary>
		ExchangeDefinitionCollection GetExchangesByName(string strDisplayName);
		ExchangeDefinition GetExchangeBySegmentID(string strSegmentID);
		ExchangeSegment GetSegment(string strSegmentID);
		ExchangeDefinitionCollection GetExchangesByAlias(string strAlias);
		bool DownloadComplete { get; }
		event MethodInvoker OnDownloadComplete;
		void _OnDownloadComplete();
		IUpdate ProcessFixMessge(FixMessage message);
		TickMatrixRequester TickMatrixRequester { get; }
		object GetCollection();
		List<string> GetDeletedExchanges();
		void Dispose();
	}
}
