/*
 * Implements IPortfolioRequester without any messaging. AmendPortfolio parses a fixed XML position
 * document and, if a Pos root is found, raises BroadcastUpdateEvent with the request's own account
 * and new book cost, then UpdateStatusEvent with "Fail". The XML contents beyond the root are not
 * read. CancelSubscription always returns true, and Dispose only sets a flag.
 */
namespace CALRIRIX.Business.Positions.Portfolio
{
    using System;
    using System.IO;
    using System.Xml.XPath;
    using GeneralFunctionLibrary.Delegates;
    using CALRIRIX.Business.Positions.Updates;

    public class MockPortfolioRequester : IPortfolioRequester
    {
        private readonly string _rootPath;
        private bool _disposed;

        #region Constructor

        public MockPortfolioRequester()
        {
            this._rootPath = "/Pos";
        }

        #endregion

        #region Public Methods

        public void AmendPortfolio(BookCostUpdate bookCostUpdate)
        {
            this.ProcessMessage(bookCostUpdate, "\r\n        <Pos A1=\"Z0082\" A2=\"#.\" remain=\"3\">\r\n            <Op A2=\"#.\" A4=\"A\" A5=\"0\" A6=\"0\" A7=\"21-AUG-12\" A8=\"10:16\" A10=\"DIAAAAAK5TGQVAN\" A11=\"21-AUG-12\" A12=\"0\" A13=\"-\" A16=\"-\" A17=\"TM.D.UKSETSBAL.SHARES.IP\" A45=\"0\" A78=\"\" A20=\"1\" A24=\"UK SETS BALANCING SHARES\" A26=\"UK SETS BALANCING SHARES\" A29=\"#.\" A32=\"1\" A39=\"AutoBalance\" A42=\"0\" A53=\"0\" A54=\"0\" A43=\"1\" A57=\"A\" A27=\"3045.299569456363\" A28=\"10332.360000000001\" A79=\"45\"/>\r\n        </Pos>");
        }

        public bool CancelSubscription(string accountId)
        {
            return true;
        }

        #endregion

        private void ProcessMessage(BookCostUpdate bookCostUpdate, string strEntry)
        {
            XPathDocument xpath = new XPathDocument(new StringReader(strEntry));
            XPathNavigator navigator = xpath.CreateNavigator();

            XPathNodeIterator position = navigator.Select(this._rootPath);

            XPathNavigator nav = position.Current;

            if (nav != null)
            {
                if (this.BroadcastUpdateEvent != null)
                {
                    // The book cost comes from the request, not from the parsed XML, so listeners
                    // get back exactly what was sent.
                    this.BroadcastUpdateEvent(bookCostUpdate.Account, bookCostUpdate.NewBookCost);
                }

                if (this.UpdateStatusEvent != null)
                {
                    // The status is raised after the broadcast and is always "Fail"; each event is
                    // skipped when it has no subscribers.
                    this.UpdateStatusEvent("Fail");
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            if (!this._disposed)
            {
                this._disposed = true;
            }
        }

        #endregion

        public event TwoParamsDelegate<string, string> BroadcastUpdateEvent;

        public event SingleParamDelegate<string> UpdateStatusEvent;
    }
}
