/*
 * Carries a SearchModel with an event; the model reference is set once at construction and exposed
 * read-only.
 */
namespace CALRIRIX.Business.Dictionary.DataModel
{
    #region Using Directives

    using System;

    #endregion

    public class SearchModelEventArgs : EventArgs
    {
        private readonly SearchModel _model;

        public SearchModelEventArgs(SearchModel model)
        {
            _model = model;
        }

        public SearchModel Model
        {
            get
            {
                return _model;
            }
        }
    }
}
